/*
 * Starts the host with only a show command and checks the first screen: the tab bar with Home
 * selected (the starred tab 0), and Home's banner and title from the fixture's API.
 */
using Xunit;

namespace QuabeDex.Tests
{
    [Collection(ApiServerFixture.Collection)]
    public class StartTests
    {
        private readonly ApiServerFixture _Server;

        public StartTests(ApiServerFixture server) => _Server = server;

        [Fact]
        public void StartsOnTheTabMenuWithHomeFromTheApi()
        {
            var screen = HostRunner.Run(_Server, null, "show");

            Assert.Contains("tabs: *0:Home | 1:Inbox | 2:Appointment | 3:Contact us | 4:Profile", screen);
            // The expected banner URL is the API URL with its /api part removed.
            Assert.Contains("BannerImage CachedImage: <" + _Server.ApiUrl.Replace("/api", "") + "/assets/banner/801.png>", screen);
            Assert.Contains("LblTitle Label: New clinic opens in Bandung", screen);
        }
    }
}
