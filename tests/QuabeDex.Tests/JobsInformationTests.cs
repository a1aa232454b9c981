using System;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The information jobs (issue 11) as a user runs them: typed touch on the host, the API stand-in behind it.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsInformationTests
    {
        private static readonly string[] LogInAsDemo =
        {
            "tap ScanQrButton", "type EntryMail demo@quabedex.example", "type EntryPassword demo1234", "tap BtnLogin", "tap ConfirmButton",
        };

        private readonly ApiServerFixture _Server;

        public JobsInformationTests(ApiServerFixture server) => _Server = server;

        /// <summary>The screen printed after the first run of <paramref name="command"/>.</summary>
        private static string After(string output, string command)
        {
            var start = output.IndexOf("> " + command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "not typed: " + command);
            var end = output.IndexOf(Environment.NewLine + "> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>The screen printed after the last command before quitting.</summary>
        private static string Final(string output)
        {
            var end = output.LastIndexOf(Environment.NewLine + "> quit", StringComparison.Ordinal);
            return output.Substring(0, end).Substring(output.LastIndexOf(Environment.NewLine + "> ", end - 1, StringComparison.Ordinal));
        }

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
            Assert.Contains("tabs: 0:Home | *1:Inbox", After(output, "tap NotificationBellButton"));
        }

        [Fact]
        public void SignedOutHomeGreetsAGuestWithoutBellAndScanAsksToLogIn()
        {
            var output = HostRunner.Run(_Server, null, "show", "tap ScanQrButton");

            var home = After(output, "show");
            Assert.Contains("FirstNameLabel Label: Guest", home);
            Assert.DoesNotContain("NotificationBellButton", home);
            Assert.Contains("[LoginView]", After(output, "tap ScanQrButton"));
        }

        [Fact]
        public void InformationMenuOpensAboutUsWhyUsFaqFacilitiesInsuranceAndTerms()
        {
            var output = HostRunner.Run(_Server, null,
                "tap BelbelorInformationButton", "pick LvMenuInfo 4", "pick LvMenuInfo 0", "back", "back", "pick LvMenuInfo 2", "back", "pick LvMenuInfo 1", "back", "back",
                "tap BelbelorInsuranceButton", "tap TabFrame 1", "back",
                "tap ScanQrButton", "tap BtnRegister", "tap SpanTermsConditions");

            Assert.Contains("TitleLabel Label: Who we are", After(output, "pick LvMenuInfo 4"));
            Assert.Contains("ExtWebView: Why QuabeDex Eye specialists only", After(output, "pick LvMenuInfo 0"));
            Assert.Contains("ExtWebView: How do I make an appointment?", After(output, "pick LvMenuInfo 2"));
            Assert.Contains("TitleLabel Label: Operating theatres", After(output, "pick LvMenuInfo 1"));
            Assert.Contains("ContentWebView ExtWebView: Show your card at the front desk.", After(output, "tap BelbelorInsuranceButton"));
            Assert.Contains("ContentWebView ExtWebView: Keep your receipt and the doctor's letter.", After(output, "tap TabFrame 1"));
            Assert.Contains("ExtWebView: By using the app you agree", After(output, "tap SpanTermsConditions"));
        }

        [Fact]
        public void ArticlesBlogsMagazinesEventsAndTheSocialFeedWithPaging()
        {
            var output = HostRunner.Run(_Server, null,
                "tap BelbelorInformationButton", "pick LvMenuInfo 3", "pick NewsListView 1", "back", "back", "pick LvMenuInfo 0", "pick MagazineListView 1", "back",
                "pick LvMenuInfo 9", "scroll TweetsListView", "back", "back",
                "tap SeeAllBlogsButton", "tap TabFrame 1", "back", "tap PromoButton", "tap EventTabFrame", "pick ContentListView 0");

            Assert.Contains("LblTitle Label: What is astigmatism?", After(output, "pick LvMenuInfo 3"));
            Assert.Contains("ExtWebView: Cataract in short Knowledge Center", After(output, "pick NewsListView 1"));
            Assert.Contains("[device] Browser.Open (SystemPreferred) " + _Server.ApiUrl.Replace("/api", "") + "/assets/magazine/701.pdf", After(output, "pick MagazineListView 1"));
            var feed = After(output, "pick LvMenuInfo 9");
            Assert.Contains("Image1 CachedImage: <" + _Server.ApiUrl.Replace("/api", "") + "/assets/social/18001.png>", feed);
            Assert.DoesNotContain("Tip 9:", feed);
            Assert.Contains("ContentLabel Label: Tip 9: Green leaves and fish are good for your eyes.", After(output, "scroll TweetsListView"));
            var lifestyle = After(output, "tap TabFrame 1");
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
            Assert.Contains("AddressEditor ExtErrorEditor: [Jl. Sabang 7, Jakarta]", empty);
            Assert.Contains("MessageEditor ExtErrorEditor: [] (Message) ! Insert message", empty);
            Assert.Contains("SendMessageButton Button: SEND (disabled)", empty);
            Assert.Contains("PhoneNumberEntry ExtErrorEntry: [12] (Mobile number) ! Enter a valid mobile number", After(output, "type PhoneNumberEntry 12"));
            Assert.Contains("MessageLabel Label: Thank you for your message. We will reply soon.", After(output, "tap SendMessageButton"));
            Assert.Contains("MessageEditor ExtErrorEditor: [] (Message) ! Insert message", After(output, "tap PhoneNumberButton"));
            Assert.Contains("[device] PhoneDialer.Open 0800 000 0000", output);
            Assert.Contains("[device] Launcher.Open https://wa.me/6280000000000", output);
            Assert.Contains("[device] Browser.Open (External) https://www.instagram.com/exampleclinic/", output);
        }
    }
}
