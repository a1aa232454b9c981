using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Configuration;
using Newtonsoft.Json.Linq;
using QuabeDex.Common.Enums;
using QuabeDex.Modules.Settings;
using QuabeDex.NativeFeatures;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.PushNotifications;
using Splat;
using Xamarin.Essentials;
using Xunit;
using Environment = Lorvobex.Configuration.Environment;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The settings jobs through the host: settings and language, advanced settings, push
    /// notifications, the no-internet toast, sleep and resume.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsSettingsTests
    {
        private readonly ApiServerFixture _Server;

        public JobsSettingsTests(ApiServerFixture server) => _Server = server;

        /// <summary>
        /// A new account, already logged in once (so the app shows no first-login welcome); gives
        /// its email and a token of its own for the test's calls.
        /// </summary>
        private (string email, string token) NewUser()
        {
            var email = $"t{Guid.NewGuid():N}@quabedex.example";
            // The account gets a full set of profile fields at registration.
            Call("register?full_name=Test%20Patient&phone=0811&gender=male&address=Street%201&dob=1990-03-07&password=secret1&password_confirmation=secret1&email=" + Uri.EscapeDataString(email));
            // The token comes from a separate login made here, so the test's own API calls do not
            // depend on the host's session.
            return (email, (string)Call("login?password=secret1&email=" + Uri.EscapeDataString(email))["data"]["access_token"]);
        }

        /// <summary>
        /// Unlike the account tests' helper, this one always POSTs, uses a client that is disposed
        /// after each call, and fails the test on any unsuccessful reply, with the whole JSON as
        /// the message.
        /// </summary>
        private JObject Call(string route, string token = null)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, _Server.ApiUrl + "/" + route))
            {
                if (token != null)
                    request.Headers.Add("Authorization", "Bearer " + token);
                var answer = JObject.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
                Assert.True((bool)answer["success"], answer.ToString());
                return answer;
            }
        }

        /// <summary>
        /// Stops at BtnLogin with no OK tap, because users made by NewUser have already logged in
        /// once.
        /// </summary>
        private static string[] LogIn(string email, string password = "secret1") =>
            new[] { "pick tabs 4", "tap LoginButton", "type EntryMail " + email, "type EntryPassword " + password, "tap BtnLogin" };

        [Fact]
        public void ChosenLanguageIsAskedKeptAndUsedAtTheNextStart()
        {
            var dataDir = HostRunner.NewDataDir();

            // EnglishButton is tapped while English is already active. IndonesianButton is tapped
            // twice: first cancelled, then confirmed.
            var output = HostRunner.Run(_Server, dataDir, "pick tabs 4", "tap <setting>", "tap EnglishButton", "tap IndonesianButton", "tap CANCEL",
                "tap IndonesianButton", "tap YES");

            // The output before the first IndonesianButton tap must hold no confirmation popup, so
            // choosing the current language asks nothing.
            Assert.DoesNotContain("[ConfirmationPopup]", output.Substring(0, output.IndexOf("> tap IndonesianButton")));
            Assert.Contains("tabs: *0:Beranda", HostRunner.Last(output));

            // A second run on the same data directory checks that the Indonesian choice is used:
            // in the video appointment link's path, in the promo date's month name and in the tab
            // titles.
            output = HostRunner.Run(_Server, dataDir, "tap VideoAppointmentButton", "tap PromoButton", "back", "pick tabs 4", "tap <setting>");
            Assert.Matches(@"\[device\] Browser.Open \(SystemPreferred\) \S+/id/teleophthalmology", output);
            Assert.Contains("LblDate Label: 01 Februari 2025", output);
            Assert.Contains("tabs: *0:Beranda | 1:Kotak Masuk", output);
            var screen = HostRunner.Last(output);
            Assert.Contains("IndonesianCheckbox Checkbox: <radiobtnon>", screen);
            Assert.Contains("EnglishCheckbox Checkbox: <radiobtn>", screen);
        }

        [Fact]
        public void AccessKeyPopupRefusesAWrongKeyAndStays()
        {
            // A wrong key is typed and confirmed; the last screen must still be the key view.
            var screen = HostRunner.Last(HostRunner.Run(_Server, null, "pick tabs 4", "tap <setting>", "tap AppVersionButton",
                "type KeyEntry not-the-key", "tap ConfirmButton"));

            Assert.Contains("[AskKeyView]", screen);
            Assert.Contains("KeyEntry ExtErrorEntry: [not-the-key]", screen);
        }

        /// <summary>
        /// The advanced settings lie behind the access key, which no run passes: the test begins
        /// behind it by its own call, in its own process, with the app joined as MainActivity joins it.
        /// </summary>
        [Fact]
        public async Task AdvanceSettingsCopiesTheTokenAndSwitchesTheApiHostWithALogout()
        {
            var (email, _) = NewUser();
            // The app is built in this process instead of through the host runner.
            FormsTestPlatform.Install();
            var platform = new PlatformEnvironment();
            System.Environment.SetEnvironmentVariable("QUABEDEX_API_URL_DEVELOPMENT", _Server.ApiUrl);
            try
            {
                AppBootstrapper.Initialize();
                // The first page is pushed from the task pool, so MainPage may have no current
                // page yet when this line returns.
                var app = new App();
                // The first menu is pushed from the task pool; a phone's single main thread would
                // finish it before the next push, so the test waits for it.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => ((Xamarin.Forms.NavigationPage)app.MainPage).CurrentPage != null, 20000));
                // Logs in through the service and saves the user, so the switch below has a
                // session to log out.
                await Locator.Current.GetService<IProfileService>().SaveUser(await Locator.Current.GetService<IAuthenticationService>().Login(email, "secret1"));
                // Registers the push token that the copy action below is expected to put on the
                // clipboard.
                await Locator.Current.GetService<IPushNotificationService>().RegisterToken("tok-advance");
                // Request log offset, so only requests made after setup are searched for the
                // logout.
                var served = _Server.Requests.Length;
                var settings = new AdvanceSettingsViewModel(platformEnvironment: platform);

                await settings.CopyToClipboard.Execute("token");
                // Index 0 is asserted below to end as the Development environment, both in the
                // configuration and on the image client.
                settings.SelectedEndpoint = 0;
                await settings.SaveSettings.Execute();

                Assert.Equal("tok-advance", Clipboard.Text);
                // The stand-in logs a request once it has answered it.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => _Server.Requests.Substring(served).Contains("POST /logout -> 200"), 5000));
                Assert.Equal(Environment.Development, Locator.Current.GetService<IConfigurationService>().CurrentApiEnvironment());
                Assert.Equal(Environment.Development, platform.Chosen);
            }
            finally
            {
                // The "?." covers a failed bootstrap that left no configuration service, so the
                // cleanup itself does not throw.
                Locator.Current.GetService<IConfigurationService>()?.UpdateApiEnvironment(Environment.Production);
                System.Environment.SetEnvironmentVariable("QUABEDEX_API_URL_DEVELOPMENT", null);
                // AppBootstrapper tells Splat that no test runner is here; the tests that follow get
                // the runner's schedulers back.
                ModeDetector.OverrideModeDetector(new DefaultModeDetector());
            }
        }

        /// <summary>The phone's image client, as MainActivity gives it: which server it was set to.</summary>
        private class PlatformEnvironment : IPlatformEnvironment
        {
            /// <summary>
            /// Null until the app calls SetFFImageHttpClient; it then holds the environment passed
            /// in.
            /// </summary>
            public Environment? Chosen;
            /// <summary>
            /// A fixed Light theme, so the theme never varies between runs.
            /// </summary>
            public Task<Theme> GetOperatingSystemTheme() => Task.FromResult(Theme.Light);
            public void SetFFImageHttpClient(Environment env) => Chosen = env;
        }

        [Fact]
        public void PushTokenIsRegisteredOnRefreshAndOnStartOnceSignedIn()
        {
            var (email, _) = NewUser();
            // A kept data directory lets the second run start signed in with the token saved by
            // the first.
            var dataDir = HostRunner.NewDataDir();
            // Offset into the request log, so only this run's registrations are searched.
            var served = _Server.Requests.Length;

            HostRunner.Run(_Server, dataDir, new[] { "push token tok-first" }.Concat(LogIn(email)).Append("wait 1").ToArray());

            var requests = _Server.Requests.Substring(served);
            Assert.Contains("POST /register-pushtoken?push_token=tok-first -> 401", requests);
            Assert.Contains("POST /register-pushtoken?push_token=tok-first -> 200", requests);

            served = _Server.Requests.Length;
            // The second run starts signed in, registers the saved tok-first at start and then
            // tok-second when it arrives.
            HostRunner.Run(_Server, dataDir, "push token tok-second", "wait 1");

            requests = _Server.Requests.Substring(served);
            Assert.Contains("POST /register-pushtoken?push_token=tok-first -> 200", requests);
            Assert.Contains("POST /register-pushtoken?push_token=tok-second -> 200", requests);
        }

        [Fact]
        public void ReceivedNotificationSetsTheInboxBadgeAndReloadsTheInboxTab()
        {
            var (email, token) = NewUser();

            var output = HostRunner.RunSteps(_Server, null, LogIn(email).Concat(new object[]
            {
                "pick tabs 0",
                (Action)(() => Call("check-in?qr=QDX-EVENT-1101", token)),
                "push receive type=event;title=Checked in",
                "pick tabs 1",
                (Action)(() => Call("check-in?qr=QDX-EVENT-1102", token)),
                "push receive type=event;title=Checked in",
            }).ToArray());

            var screens = output.Split(System.Environment.NewLine + "> ");
            // The last screen after "pick tabs 0" shows the inbox badge at one.
            Assert.Contains("tabs: *0:Home | 1:Inbox (1) |", screens.Last(x => x.StartsWith("pick tabs 0")));
            // The push screen taken while Home was selected is the first of the two pushes, and
            // its badge shows two.
            Assert.Contains("tabs: *0:Home | 1:Inbox (2) |", screens.Last(x => x.StartsWith("push receive")
                && x.Contains("*0:Home")));
            // The second push arrives while the inbox tab is open, and the reloaded inbox lists
            // both check-ins.
            var inbox = HostRunner.Last(output);
            Assert.Contains("TitleLabel Label: Checked in: Children's Vision Day", inbox);
            Assert.Contains("TitleLabel Label: Checked in: Glaucoma Awareness Walk", inbox);
        }

        [Fact]
        public void OpenedNotificationOpensItsLinkSurveyAppointmentOrTheInbox()
        {
            // Logged in once before, so the app shows no first-login welcome.
            Call("login?email=demo%40quabedex.example&password=demo1234");
            var output = HostRunner.Run(_Server, null, LogIn("demo@quabedex.example", "demo1234").Concat(new[]
            {
                "push open type=link;url=https://example.org/news/1",
                "push open type=CESAT;survey_url=https://example.org/survey",
                "push open type=appointment;target_id=AP9999",
                "wait 1",
                "tap ConfirmButton",
                "push open type=appointment;target_id=AP1006",
                "wait 1",
                "back",
                "push open type=appointment;target_id=AP1006",
                "wait 1",
                "push open type=general;title=Hello",
                "wait 1",
            }).ToArray());

            Assert.Contains("[device] Browser.Open (External) https://example.org/news/1", output);
            // The survey URL gets a device_id query value in the 36-character dashed GUID form.
            Assert.Matches(@"\[device\] Browser.Open \(SystemPreferred\) https://example.org/survey\?device_id=[0-9a-f-]{36}", output);
            Assert.Contains("MessageLabel Label: The appointment was not found.", output);
            // The known appointment opens as a detail page on top of the tab menu.
            Assert.Contains("== TabMenuView > DetailAppointmentView" + System.Environment.NewLine, output);
            // Opening it again does not stack a second detail page.
            Assert.DoesNotContain("DetailAppointmentView > DetailAppointmentView", output);
            var screen = HostRunner.Last(output);
            // The general notice leaves the tab menu on top, with the Inbox tab selected.
            Assert.Contains("== TabMenuView" + System.Environment.NewLine, screen);
            Assert.Contains("*1:Inbox", screen);
        }

        [Fact]
        public void GoingOfflineShowsTheNoInternetToastOnce()
        {
            var output = HostRunner.Run(_Server, null, "offline", "online");

            // Across the whole run, exactly one output line is the toast.
            Assert.Single(output.Split(System.Environment.NewLine), x => x == "[dialog] [Toast] No internet connection");
            // The substring runs from the "> offline" prompt up to the "> online" prompt, with the
            // length taken as the difference of their positions. The toast must fall inside that
            // span.
            Assert.Contains("[dialog] [Toast] No internet connection", output.Substring(output.IndexOf("> offline"), output.IndexOf("> online") - output.IndexOf("> offline")));
        }

        [Fact]
        public void SleepHoldsImageLoadsUntilResume()
        {
            var served = _Server.Requests.Length;
            string asleep = null;

            // The action runs after the promo tap but before resume, and captures the requests
            // made while the app sleeps.
            HostRunner.RunSteps(_Server, null, "sleep", "tap PromoButton", (Action)(() => asleep = _Server.Requests.Substring(served)), "resume", "wait 1");

            // The promo list is still fetched while asleep, but none of its images are.
            Assert.Contains("GET /promo?", asleep);
            Assert.DoesNotContain("/assets/promo/", asleep);
            // After resume, the held image load is made and answered.
            Assert.Contains("GET /assets/promo/901.png -> 200", _Server.Requests.Substring(served));
        }
    }
}
