/*
 * Builds Refit clients for interface T, one per Fusillade priority, each created lazily on first
 * use. All three go through one factory: a new HttpClient with the given base address, timeout and
 * JSON Accept header, whose handler chain is a priority-tagged rate limiter over
 * HttpAuthenticationHandler. An optional IHttpHelper is registered in Splat before any client
 * exists, and the constructor also replaces Newtonsoft's global default settings.
 */
using System;
using System.Net.Http;
using Fusillade;
using Newtonsoft.Json;
using Refit;
using Splat;
using Lorvobex.ServiceBaseModule.Infrastructure.HttpTools;

namespace Lorvobex.ServiceBaseModule
{
    public interface IApiService<T>
    {
        T UserInitiated { get; }

        T Background { get; }

        T Speculative { get; }
    }

    public interface IHttpHelper
    {
        byte[] GenerateBasicAuth(Configuration.Environment env);
        System.Threading.Tasks.Task<string> GetTokenAsync();
    }

    public class ApiService<T> : IApiService<T>
    {
        private readonly Lazy<T> _Background;

        private readonly Lazy<T> _UserInitiated;

        private readonly Lazy<T> _Speculative;

        public T Speculative => _Speculative.Value;

        public T UserInitiated => _UserInitiated.Value;

        public T Background => _Background.Value;

        /// <summary>
        /// Registering the helper here works because the Lazy factories below only run later;
        /// HttpAuthenticationHandler is built without a helper argument and looks one up in Splat
        /// when it is constructed.
        /// </summary>
        public ApiService(string apiBaseAddress, TimeSpan apiTimeout, IHttpHelper httpHelper = null)
        {
            if (httpHelper != null)
                Locator.CurrentMutable.RegisterConstant(httpHelper);

            // Process-wide setting: every later JsonConvert call that relies on default settings
            // omits null-valued properties.
            JsonConvert.DefaultSettings = (() =>
            {
                var settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                return settings;
            });

            Func<HttpMessageHandler, T> createClient = messageHandler => RestService.For<T>(
            new HttpClient(messageHandler)
            { BaseAddress = new Uri(apiBaseAddress), Timeout = apiTimeout, DefaultRequestHeaders = { { "Accept", "application/json" }, } },
            new RefitSettings(new NewtonsoftJsonContentSerializer())
            );

            _Background = new Lazy<T>(() => createClient(new RateLimitedHttpMessageHandler(new HttpAuthenticationHandler(), Priority.Background)));

            _UserInitiated = new Lazy<T>(() => createClient(new RateLimitedHttpMessageHandler(new HttpAuthenticationHandler(), Priority.UserInitiated)));

            _Speculative = new Lazy<T>(() => createClient(new RateLimitedHttpMessageHandler(new HttpAuthenticationHandler(), Priority.Speculative)));

        }
    }
}
