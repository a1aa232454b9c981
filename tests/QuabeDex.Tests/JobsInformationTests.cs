/*
 * Runs scripted user commands through the app host against the shared API fixture and checks the
 * home, information, promo, contact-us, inbox and QR check-in screens. Tests that need a fresh
 * user make one over HTTP with NewAccount, optionally checked in to events, and sign in with the
 * LogIn steps. QR tests write a bitmap with QrPicture and pass its path to the host's qr command.
 * Commands flattens the script for HostRunner, and After and Final cut the single output into
 * screens. The last test instead registers services in Splat's process-wide locator and calls the
 * inbox service directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Configuration;
using Lorvobex.Language;
using Lorvobex.ServiceBaseModule;
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Services.Inboxes;
using QuabeDex.Services.Profiles;
using Splat;
using Environment = System.Environment;
using Newtonsoft.Json.Linq;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The information jobs as a user runs them: typed touch on the host, the API stand-in behind it.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsInformationTests
    {
        /// <summary>
        /// ScanQrButton comes first because, signed out, it opens the login screen.
        /// </summary>
        private static readonly string[] LogInAsDemo =
        {
            "tap ScanQrButton", "type EntryMail demo@quabedex.example", "type EntryPassword demo1234", "tap BtnLogin", "tap ConfirmButton",
        };

        private readonly ApiServerFixture _Server;

        public JobsInformationTests(ApiServerFixture server) => _Server = server;

        /// <summary>The screen printed after the first run of <paramref name="command"/>.</summary>
        private static string After(string output, string command)
        {
            // Only the first time the command was typed is found; the prompt and line break around
            // it keep a longer command with the same start from matching. The result begins with
            // the echoed command line.
            var start = output.IndexOf("> " + command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "not typed: " + command);
            // Searching from start + 1 skips the prompt just found; with no later prompt the rest
            // of the output is the screen.
            var end = output.IndexOf(Environment.NewLine + "> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>The screen printed after the last command before quitting.</summary>
        private static string Final(string output)
        {
            // The output must contain a "> quit" line; end marks where it starts.
            var end = output.LastIndexOf(Environment.NewLine + "> quit", StringComparison.Ordinal);
            // The last prompt before quit starts the final command's echo, and everything from
            // there up to quit is its screen.
            return output.Substring(0, end).Substring(output.LastIndexOf(Environment.NewLine + "> ", end - 1, StringComparison.Ordinal));
        }

        /// <summary>
        /// A new account made through the API stand-in, checked in to the events of <paramref name="qrCodes"/>;
        /// its email, password secret1.
        /// </summary>
        private string NewAccount(params string[] qrCodes)
        {
            // A Guid in N format (32 hex digits, no dashes) gives each call its own address on the
            // shared server.
            var email = $"i{Guid.NewGuid():N}@quabedex.example";
            using (var client = new HttpClient())
            {
                // Posts the form and parses the JSON reply; .Result blocks until the response
                // arrives.
                JObject Post(string route, Dictionary<string, string> form) =>
                    JObject.Parse(client.PostAsync(_Server.ApiUrl + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
                Post("/register", new Dictionary<string, string> { ["full_name"] = "Rina Sari", ["email"] = email, ["password"] = "secret1", ["password_confirmation"] = "secret1" });
                // A login reply without data throws here.
                var token = (string)Post("/login", new Dictionary<string, string> { ["email"] = email, ["password"] = "secret1" })["data"]["access_token"];
                // The check-ins go out with the new user's bearer token, so it is set on the
                // client first.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                // As the inbox tests show, the account then holds a welcome message plus one
                // message per check-in: one code gives 2, two codes give 3.
                foreach (var qr in qrCodes)
                    Post("/check-in", new Dictionary<string, string> { ["qr"] = qr });
            }
            return email;
        }

        /// <summary>
        /// open is the tap that reaches the login screen: ScanQrButton from home, or LoginButton on
        /// the signed-out inbox tab.
        /// </summary>
        private static string[] LogIn(string email, string open = "tap ScanQrButton") =>
            new[] { open, "type EntryMail " + email, "type EntryPassword secret1", "tap BtnLogin", "tap ConfirmButton" };

        /// <summary>A picture of the QR code of <paramref name="text"/>, as the scanner's camera would see it (a BMP file).</summary>
        private static string QrPicture(string text)
        {
            // ZXing may return a matrix larger than 200 by 200, so every size below comes from the
            // matrix.
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 200, 200);
            var path = Path.Combine(Path.GetTempPath(), $"qr-{Guid.NewGuid():N}.bmp");
            // BMP rows are padded to a multiple of 4 bytes: width 200 gives 600 bytes, already
            // aligned, while 201 would give 603, rounded up to 604.
            int width = matrix.Width, height = matrix.Height, stride = (width * 3 + 3) & ~3;
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new[] { (byte)'B', (byte)'M' });
                // File size (54 header bytes plus pixels), two reserved shorts written as one
                // zero, pixel offset 54, then the 40-byte info header's size, width and height; a
                // positive height stores rows bottom-up.
                foreach (var value in new[] { 54 + stride * height, 0, 54, 40, width, height })
                    file.Write(value);
                // One colour plane at 24 bits per pixel, so no palette follows.
                file.Write((short)1);
                file.Write((short)24);
                // No compression, the pixel data size, the resolution in pixels per metre both
                // ways, and zero palette counts.
                foreach (var value in new[] { 0, stride * height, 2835, 2835, 0, 0 })
                    file.Write(value);
                // Rows go from the matrix's last row up, to match the bottom-up order.
                for (var y = height - 1; y >= 0; y--)
                {
                    var row = new byte[stride];
                    for (var x = 0; x < width; x++)
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = matrix[x, y] ? (byte)0 : (byte)255;
                    file.Write(row);
                }
            }
            return path;
        }

        /// <summary>
        /// Any part that is neither a string[] nor a string fails the cast.
        /// </summary>
        private static string[] Commands(params object[] parts)
        {
            var list = new System.Collections.Generic.List<string>();
            foreach (var part in parts)
                if (part is string[] many) list.AddRange(many); else list.Add((string)part);
            return list.ToArray();
        }

        [Fact]
        public void HomeShowsTheUserAndItsShortcutsOpenTheirPages()
        {
            // Signs in as the demo user, opens each home shortcut and goes back before the next,
            // ending on the bell.
            var output = HostRunner.Run(_Server, null, Commands(LogInAsDemo,
                "show", "tap PromoButton", "back", "tap BelbelorInsuranceButton", "back", "tap ImgNews", "back", "tap ImgStory", "back", "tap NotificationBellButton"));

            var home = After(output, "show");
            Assert.Contains("FirstNameLabel Label: Dewi", home);
            Assert.Contains("NotificationBellButton ImageButton", home);
            Assert.Contains("LblTitle Label: Dry eyes at the office", home);
            Assert.Contains("TitleLabel Label: LASIK 20% off", After(output, "tap PromoButton"));
            Assert.Contains("TabTitleLabel Label: Mitra Medika Insurance", After(output, "tap BelbelorInsuranceButton"));
            Assert.Contains("ExtWebView: New clinic opens in Bandung News", After(output, "tap ImgNews"));
            Assert.Contains("[ListTestimoniesView]", After(output, "tap ImgStory"));
            // The bell switches to the Inbox tab; the star marks the selected tab.
            Assert.Contains("tabs: 0:Home | *1:Inbox", After(output, "tap NotificationBellButton"));
        }

        [Fact]
        public void SignedOutHomeGreetsAGuestWithoutBellAndScanAsksToLogIn()
        {
            var output = HostRunner.Run(_Server, null, "show", "tap ScanQrButton");

            var home = After(output, "show");
            Assert.Contains("FirstNameLabel Label: Guest", home);
            // Signed out, the bell is still printed but hidden.
            Assert.Contains("NotificationBellButton ImageButton: <notification> (hidden)", home);
            Assert.Contains("[LoginView]", After(output, "tap ScanQrButton"));
        }

        [Fact]
        public void InformationMenuOpensAboutUsWhyUsFaqFacilitiesInsuranceAndTerms()
        {
            var output = HostRunner.Run(_Server, null,
                "tap BelbelorInformationButton", "pick LvMenuInfo 4", "pick LvMenuInfo 0", "back", "back", "pick LvMenuInfo 2", "back", "pick LvMenuInfo 1", "back", "back",
                "tap BelbelorInsuranceButton", "tap TabFrame 1", "wait 0.5", "back",
                "tap ScanQrButton", "tap BtnRegister", "tap SpanTermsConditions");

            Assert.Contains("TitleLabel Label: Who we are", After(output, "pick LvMenuInfo 4"));
            Assert.Contains("ExtWebView: Why QuabeDex Eye specialists only", After(output, "pick LvMenuInfo 0"));
            Assert.Contains("ExtWebView: How do I make an appointment?", After(output, "pick LvMenuInfo 2"));
            Assert.Contains("TitleLabel Label: Operating theatres", After(output, "pick LvMenuInfo 1"));
            Assert.Contains("ContentWebView ExtWebView: Show your card at the front desk.", After(output, "tap BelbelorInsuranceButton"));
            // The second insurance tab's content is read after a short wait.
            Assert.Contains("ContentWebView ExtWebView: Keep your receipt and the doctor's letter.", After(output, "wait 0.5"));
            Assert.Contains("ExtWebView: By using the app you agree", After(output, "tap SpanTermsConditions"));
        }

        [Fact]
        public void ArticlesBlogsMagazinesEventsAndTheSocialFeedWithPaging()
        {
            var output = HostRunner.Run(_Server, null,
                "tap BelbelorInformationButton", "pick LvMenuInfo 3", "pick NewsListView 1", "back", "back", "pick LvMenuInfo 0", "pick MagazineListView 1", "back",
                "pick LvMenuInfo 9", "scroll TweetsListView", "back", "back",
                "tap SeeAllBlogsButton", "tap TabFrame 1", "wait 0.7", "back", "tap PromoButton", "tap EventTabFrame", "pick ContentListView 0");

            Assert.Contains("LblTitle Label: What is astigmatism?", After(output, "pick LvMenuInfo 3"));
            Assert.Contains("ExtWebView: Cataract in short Knowledge Center", After(output, "pick NewsListView 1"));
            // The link is the server root (the API URL without "/api") plus the PDF path.
            Assert.Contains("[device] Browser.Open (SystemPreferred) " + _Server.ApiUrl.Replace("/api", "") + "/assets/magazine/701.pdf", After(output, "pick MagazineListView 1"));
            var feed = After(output, "pick LvMenuInfo 9");
            Assert.Contains("Image1 CachedImage: <" + _Server.ApiUrl.Replace("/api", "") + "/assets/social/18001.png>", feed);
            // The ninth tip is missing from the feed's first page and shows up only after the
            // scroll.
            Assert.DoesNotContain("Tip 9:", feed);
            Assert.Contains("ContentLabel Label: Tip 9: Green leaves and fish are good for your eyes.", After(output, "scroll TweetsListView"));
            // The second blog tab shows only its own articles; the office article from the first
            // tab is gone.
            var lifestyle = After(output, "wait 0.7");
            Assert.Contains("LblTitle Label: Sunglasses are not only for style", lifestyle);
            Assert.DoesNotContain("Dry eyes at the office", lifestyle);
            Assert.Contains("LblTitle Label: Children's Vision Day", After(output, "tap EventTabFrame"));
            Assert.Contains("ExtWebView: Glaucoma Awareness Walk Event", After(output, "pick ContentListView 0"));
        }
        [Fact]
        public void PromoDetailFormIsFilledFromTheProfileAndSentOnlyWhenValid()
        {
            var output = HostRunner.Run(_Server, null, Commands(LogInAsDemo,
                "tap PromoButton", "tap BannerImage", "tap UseVoucherButton", "type PhoneNumberEntry 12", "tap SendButton",
                "type PhoneNumberEntry 081298765432", "tap SendButton", "tap ConfirmButton"));

            Assert.Contains("ExtWebView: Promotion 01 February 2025 20% off LASIK at every clinic.", After(output, "tap BannerImage"));
            Assert.Contains("FullNameEntry ExtErrorEntry: [Dewi Anggraini]", After(output, "tap UseVoucherButton"));
            // With "12" the send tap leaves the form open, shows the number error and keeps SEND
            // disabled.
            var wrong = After(output, "tap SendButton");
            Assert.Contains("[FormIdentityPopup]", wrong);
            Assert.Contains("PhoneNumberEntry ExtErrorEntry: [12] (WhatsApp Number) ! Enter a valid mobile number", wrong);
            Assert.Contains("SendButton Button: SEND (disabled)", wrong);
            Assert.Contains("MessageLabel Label: THANK YOU, WE WILL CONTACT YOU SOON", Final(output));
        }

        [Fact]
        public void ContactUsSendsTheMessageWithTheProfileAndOpensCallWhatsappAndSocialPages()
        {
            var output = HostRunner.Run(_Server, null, Commands(LogInAsDemo,
                "pick tabs 3", "type PhoneNumberEntry 12", "type PhoneNumberEntry 081234567890", "type MessageEditor Can I bring my glasses?",
                "tap SendMessageButton", "tap ConfirmButton", "tap PhoneNumberButton", "tap WhatsappNumberButton", "tap InstagramButton"));

            var empty = After(output, "pick tabs 3");
            // The address comes from the profile; the empty message keeps SEND disabled.
            Assert.Contains("AddressEditor ExtErrorEditor: [Jl. Sabang 7, Jakarta]", empty);
            Assert.Contains("MessageEditor ExtErrorEditor: [] (Message) ! Insert message", empty);
            Assert.Contains("SendMessageButton Button: SEND (disabled)", empty);
            Assert.Contains("PhoneNumberEntry ExtErrorEntry: [12] (Mobile number) ! Enter a valid mobile number", After(output, "type PhoneNumberEntry 12"));
            Assert.Contains("MessageLabel Label: Thank you for your message. We will reply soon.", After(output, "tap SendMessageButton"));
            // After sending, the message editor is empty again.
            Assert.Contains("MessageEditor ExtErrorEditor: [] (Message) ! Insert message", After(output, "tap PhoneNumberButton"));
            // The device calls are searched in the whole output rather than a single screen.
            Assert.Contains("[device] PhoneDialer.Open 0800 000 0000", output);
            Assert.Contains("[device] Launcher.Open https://wa.me/6280000000000", output);
            Assert.Contains("[device] Browser.Open (External) https://www.instagram.com/exampleclinic/", output);
        }
        [Fact]
        public void InboxOffersLogInThenListsMessagesAndReadingOneLowersTheUnreadCount()
        {
            // One check-in gives the new account two unread messages: the check-in and the
            // welcome.
            var email = NewAccount("QDX-EVENT-1102");
            var output = HostRunner.Run(_Server, null, Commands("pick tabs 1", LogIn(email, "tap LoginButton"),
                "show", "pick InboxListView 1", "back", "pick InboxListView 0"));

            var signedOut = After(output, "pick tabs 1");
            Assert.Contains("DescriptionInfo Label: Log in to see your profile", signedOut);
            Assert.Contains("LoginButton Button: LOG IN", signedOut);
            var inbox = After(output, "show");
            // "(2)" is the unread count on the tab.
            Assert.Contains("1:Inbox (2)", inbox);
            Assert.Contains("TitleLabel Label: Checked in: Children's Vision Day", inbox);
            Assert.Contains("ContentLabel Label: Hello Rina Sari, your account is ready.", After(output, "pick InboxListView 1"));
            // The first back follows reading the welcome message in row 1, so the count drops to
            // 1.
            var back = After(output, "back");
            Assert.Contains("1:Inbox (1)", back);
            // \s+ spans the line break, so the mark must sit right above the check-in title and no
            // longer above the welcome title.
            Assert.Matches(@"UnreadMark BoxView\s+TitleLabel Label: Checked in", back);
            Assert.DoesNotMatch(@"UnreadMark BoxView\s+TitleLabel Label: Welcome", back);
            Assert.Contains("ExtWebView: Children's Vision Day Event", After(output, "pick InboxListView 0"));
        }

        [Fact]
        public void ScanningAnEventsCodeChecksInAndShowsTheEventToShareAndClose()
        {
            var email = NewAccount();
            // The whole command, temp path included, is later the key for After.
            var scan = "qr " + QrPicture("QDX-EVENT-1101");
            var output = HostRunner.Run(_Server, null, Commands(LogIn(email), "tap ScanQrButton", scan, "tap ShareButton", "tap DoneButton"));

            var result = After(output, scan);
            Assert.Contains("[ScanQrResultView]", result);
            Assert.Contains("EventTitleLabel Label: Glaucoma Awareness Walk", result);
            Assert.Contains("ContentWebView ExtWebView: Start at Taman Suropati, 06:30.", result);
            // The share text ends with a link built from the server root and event 1101.
            Assert.Contains("[device] Share.Request Glaucoma Awareness Walk: Join the Glaucoma Awareness Walk! " + _Server.ApiUrl.Replace("/api", "") + "/event/1101", output);
            Assert.Contains("[ScanQrView]", After(output, "tap DoneButton"));
        }

        [Fact]
        public void ACodeOfNoEventAndASecondCheckInAreRefused()
        {
            // The account is already checked in to 1101, so scanning 1101 again is refused.
            var email = NewAccount("QDX-EVENT-1101");
            var other = "qr " + QrPicture("https://example.org/not-an-event");
            // ConfirmButton dismisses the first refusal before the second scan.
            var output = HostRunner.Run(_Server, null, Commands(LogIn(email), "tap ScanQrButton", other, "tap ConfirmButton", "qr " + QrPicture("QDX-EVENT-1101")));

            Assert.Contains("MessageLabel Label: This QR code is not one of our events.", After(output, other));
            Assert.Contains("MessageLabel Label: You have already checked in to this event.", Final(output));
            Assert.DoesNotContain("[ScanQrResultView]", output);
        }
        [Fact]
        public async Task InboxPagesAddUpAndReadingOneLowersTheUnreadCount()
        {
            // As AppBootstrapper.RegisterServices does, for the services used here.
            Locator.CurrentMutable.Register<IApiService<IAuthenticationApi>>(() => new ApiService<IAuthenticationApi>(_Server.ApiUrl, Constant.ApiTimeout));
            // Register builds a new API service at every resolve, and RegisterLazySingleton makes
            // one instance on first use. These registrations stay in the process-wide locator
            // after this test.
            Locator.CurrentMutable.Register<IApiService<IProfileAPI>>(() => new ApiService<IProfileAPI>(_Server.ApiUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IInboxApi>>(() => new ApiService<IInboxApi>(_Server.ApiUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.RegisterLazySingleton<IHttpHelper>(() => new HttpHelper());
            Locator.CurrentMutable.RegisterLazySingleton<ILanguageService>(() => new LanguageService());
            Locator.CurrentMutable.RegisterLazySingleton<IConfigurationService>(() => new ConfigurationService());
            Locator.CurrentMutable.RegisterLazySingleton<ISettings>(() => new Settings());
            // Two check-ins plus the welcome give three messages.
            var email = NewAccount("QDX-EVENT-1101", "QDX-EVENT-1102");
            var profiles = new ProfileService();
            await profiles.SaveUser(await new AuthenticationService().Login(email, "secret1"));
            try
            {
                var inboxes = new InboxService();
                // Page 1 of size 2 holds two of the three messages, so more can load.
                await inboxes.GetInboxes(1, 2);
                Assert.Equal(2, inboxes.Inboxes.Count);
                Assert.True(inboxes.CanLoadMore);
                // Page 2 adds the third to the same collection, giving 3, and paging ends.
                await inboxes.GetInboxes(2, 2);
                Assert.Equal(3, inboxes.Inboxes.Count);
                Assert.False(inboxes.CanLoadMore);

                // LastAsync waits for the unread observable to complete and takes its last value:
                // all 3 unread.
                Assert.Equal(3, await inboxes.GetUnreadInboxes().LastAsync());
                // Reading the message with the smallest key lowers the unread count to 2.
                await inboxes.UpdateReadStatus(inboxes.Inboxes.Keys.Min());
                Assert.Equal(2, await inboxes.GetUnreadInboxes().LastAsync());
                // One page of 10 reloads all three, with exactly one read.
                await inboxes.GetInboxes(1, 10);
                Assert.Single(inboxes.Inboxes.Items, x => x.IsRead);
            }
            finally
            {
                // Logout is in finally, so it runs even when an assertion throws.
                await profiles.Logout(true);
            }
        }
    }
}
