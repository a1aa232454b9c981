/*
 * In-process tests of the language, configuration and HTTP authentication rules, run against a
 * Preferences store that is redirected to a temp folder. Every class here derives from
 * PreferencesTestBase; xUnit builds a new instance per test, so each test starts with an empty
 * settings folder. The assembly-wide attribute keeps that process-wide variable from changing
 * under a running test. The handler tests send requests through HttpAuthenticationHandler into a
 * recording inner handler. The login test instead runs the full client chain against an
 * HttpListener on a free local port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Configuration;
using Lorvobex.Language;
using Lorvobex.ServiceBaseModule;
using Lorvobex.ServiceBaseModule.Infrastructure.HttpTools;
using Splat;
using Xamarin.Essentials;
using Xunit;

// Preferences live in one folder named by a process-wide variable, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuabeDex.Tests
{
    /// <summary>
    /// Points the Preferences stand-in at a new empty folder for each test.
    /// </summary>
    public abstract class PreferencesTestBase
    {
        /// <summary>
        /// Runs before every test because of the per-test instance; the folder is only named here
        /// and not created.
        /// </summary>
        protected PreferencesTestBase()
        {
            var folder = Path.Combine(Path.GetTempPath(), "quabedex-tests", Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("QUABEDEX_DATA_DIR", folder);
        }
    }

    public class LanguageRulesTests : PreferencesTestBase
    {
        [Fact]
        public void LanguageIsEnglishByDefaultAndTheChoiceIsKept()
        {
            // A fresh service over the empty folder finds no stored choice, which reads as
            // English.
            Assert.Equal(Language.English, new LanguageService().GetCurrentLanguage());

            // A separate instance writes the choice and a third reads it, so the check proves the
            // choice is stored and not merely held on the object.
            new LanguageService().ChangeLanguage(Language.Indonesian);

            Assert.Equal(Language.Indonesian, new LanguageService().GetCurrentLanguage());
        }
    }

    public class ConfigurationRulesTests : PreferencesTestBase
    {
        [Fact]
        public void ApiEnvironmentIsStoredByNameAndReadBack()
        {
            // Later service instances see the environment through Preferences, not through this
            // object.
            new ConfigurationService().UpdateApiEnvironment(Lorvobex.Configuration.Environment.Development);

            // The stored form is the enum member's name text under the "apiEnvironment" key, read
            // back here directly from Preferences.
            Assert.Equal("Development", Preferences.Get("apiEnvironment", string.Empty));
            Assert.Equal(Lorvobex.Configuration.Environment.Development, new ConfigurationService().CurrentApiEnvironment());
        }

        [Fact]
        public void MissingEnvironmentIsProductionAndAnUnreadableOneIsDevelopment()
        {
            var service = new ConfigurationService();
            // With no stored key the service reports Production.
            Assert.Equal(Lorvobex.Configuration.Environment.Production, service.CurrentApiEnvironment());

            // A stored text the service cannot read as an environment yields Development, not the
            // Production default.
            Preferences.Set("apiEnvironment", "Staging");
            Assert.Equal(Lorvobex.Configuration.Environment.Development, service.CurrentApiEnvironment());
        }

        [Fact]
        public void GetApiEnvironmentPicksTheAddress()
        {
            var service = new ConfigurationService();

            // The address depends on both the environment and the boolean flag: Production gives a
            // different host with the flag than without it.
            Assert.Equal("https://development.clinic.example", service.GetApiEnvironment(Lorvobex.Configuration.Environment.Development, true));
            Assert.Equal("https://trans-api.clinic.example", service.GetApiEnvironment(Lorvobex.Configuration.Environment.Production));
            Assert.Equal("https://clinic.example", service.GetApiEnvironment(Lorvobex.Configuration.Environment.Production, true));
        }

        [Fact]
        public void DeviceIdIsMadeOnceAndKept()
        {
            // The first call creates a non-blank id and stores it; a second instance over the same
            // folder returns that same value.
            var first = new ConfigurationService().GetDeviceId();

            Assert.False(string.IsNullOrWhiteSpace(first));
            Assert.Equal(first, new ConfigurationService().GetDeviceId());
        }
    }

    public class HttpAuthenticationHandlerTests : PreferencesTestBase
    {
        /// <summary>
        /// Fixed credentials and a fixed token let the tests compare headers exactly; the
        /// environment argument is ignored.
        /// </summary>
        private class FakeHttpHelper : IHttpHelper
        {
            public byte[] GenerateBasicAuth(Lorvobex.Configuration.Environment env) => Encoding.UTF8.GetBytes("app:secret");

            public Task<string> GetTokenAsync() => Task.FromResult("user-token");
        }

        /// <summary>
        /// Keeps the request it is sent and answers with the given JSON.
        /// </summary>
        private class RecordingHandler : HttpMessageHandler
        {
            /// <summary>
            /// The body returned for every request, "{}" by default.
            /// </summary>
            private readonly string _Json;

            public RecordingHandler(string json = "{}")
            {
                _Json = json;
            }

            /// <summary>
            /// The request as it reached the inner handler, after the outer handler rewrote it; it
            /// is replaced on each send.
            /// </summary>
            public HttpRequestMessage Request { get; private set; }

            /// <summary>
            /// Always answers 200 with the stored JSON and never touches the network.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(_Json, Encoding.UTF8, "application/json")
                });
            }
        }

        /// <summary>
        /// Builds a new handler chain per call with fresh language and configuration services, so
        /// it picks up whatever environment Preferences holds at that moment. It returns the
        /// outgoing request as the inner handler saw it.
        /// </summary>
        private static async Task<HttpRequestMessage> Send(HttpRequestMessage request)
        {
            var inner = new RecordingHandler();
            var handler = new HttpAuthenticationHandler(inner, new FakeHttpHelper(), new LanguageService(), new ConfigurationService());
            await new HttpMessageInvoker(handler).SendAsync(request, CancellationToken.None);
            return inner.Request;
        }

        [Fact]
        public async Task BearerTokenGoesOnlyWithTheTokenMark()
        {
            // The host is kept unchanged, since the default environment is Production and no host
            // rewrite is expected.
            var marked = new HttpRequestMessage(HttpMethod.Get, "https://trans-api.clinic.example/profile");
            // The presence of a "token" header, even an empty one, is the mark that asks for the
            // user's token.
            marked.Headers.Add("token", "");
            var sent = await Send(marked);

            // A marked request gets Bearer with the helper's token, and the marker header is
            // removed before sending.
            Assert.Equal("Bearer", sent.Headers.Authorization.Scheme);
            Assert.Equal("user-token", sent.Headers.Authorization.Parameter);
            Assert.False(sent.Headers.Contains("token"));
            Assert.Equal("trans-api.clinic.example", sent.RequestUri.Host);

            // An unmarked request falls back to Basic, carrying the base64 of the helper's
            // credential bytes.
            sent = await Send(new HttpRequestMessage(HttpMethod.Get, "https://trans-api.clinic.example/doctors"));

            Assert.Equal("Basic", sent.Headers.Authorization.Scheme);
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("app:secret")), sent.Headers.Authorization.Parameter);
        }

        [Fact]
        public async Task DevelopmentRewritesTheHostOnly()
        {
            // Stored before Send, because Send builds a new ConfigurationService that reads the
            // environment from Preferences.
            new ConfigurationService().UpdateApiEnvironment(Lorvobex.Configuration.Environment.Development);

            var sent = await Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:5080/api/doctors?page=2"));

            // Only the host is replaced: the scheme, port 5080, path and query survive unchanged.
            Assert.Equal("http://development.clinic.example:5080/api/doctors?page=2", sent.RequestUri.ToString());
        }

        /// <summary>
        /// Answers each request on a local port with the next JSON body, through the app's own
        /// client chain (ApiService, its handlers, Refit and the JSON reader).
        /// </summary>
        [Fact]
        public async Task LoginUnwrapsTheUserOrRaisesTheServerAlert()
        {
            // Registered as constants in Splat's global locator before the client is built; the
            // registrations stay for the rest of the test process.
            Locator.CurrentMutable.RegisterConstant<ILanguageService>(new LanguageService());
            Locator.CurrentMutable.RegisterConstant<IConfigurationService>(new ConfigurationService());
            // Free port chosen as in the fixture: bind to port 0, read the port the OS assigned,
            // release it, then hand it to the HttpListener.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var paths = new System.Collections.Generic.List<string>();
            // Serves exactly one request: it records the method and path and replies with the
            // given JSON. It has to be started before the call it answers, because that call waits
            // for the reply.
            async Task Answer(string json)
            {
                var context = await listener.GetContextAsync();
                paths.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                var body = Encoding.UTF8.GetBytes(json);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
            var service = new AuthenticationService(new ApiService<IAuthenticationApi>($"http://127.0.0.1:{port}/api", TimeSpan.FromSeconds(10), new FakeHttpHelper()));

            // Started but not awaited, so the listener waits while Login sends; it is awaited
            // afterwards so the path is recorded before the asserts.
            var answered = Answer("{\"success\":true,\"data\":{\"email\":\"a@b.example\",\"access_token\":\"t1\"}}");
            var user = await service.Login("a@b.example", "secret");
            await answered;
            // A success envelope has its data object unwrapped into the returned user, with
            // access_token mapped to AccessToken.
            Assert.Equal("t1", user.AccessToken);
            Assert.Equal("POST /api/login", paths[0]);

            // A failure envelope makes Login throw ApiException. The exception carries the alert's
            // code, and its message is the alert's message.
            answered = Answer("{\"success\":false,\"alert\":{\"code\":101,\"message\":\"Verify your e-mail\"}}");
            var failure = await Assert.ThrowsAsync<Lorvobex.Common.ApiException>(async () => await service.Login("a@b.example", "secret"));
            await answered;
            Assert.Equal(101, failure.Alert.Code);
            Assert.Equal("Verify your e-mail", failure.Message);
        }
    }
}
