/*
 * Delegating handler that prepares each outgoing request before passing it on to its inner
 * handler. In the development environment it swaps the host. It adds bearer or basic credentials
 * through IHttpHelper and sets Accept-Language from the current language. Dependencies come from
 * constructor arguments or, when omitted, from the Splat locator.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using Lorvobex.Language;
using Lorvobex.Configuration;

namespace Lorvobex.ServiceBaseModule.Infrastructure.HttpTools
{
    public class HttpAuthenticationHandler : DelegatingHandler
    {
        private readonly IHttpHelper _HttpHelper;
        private readonly ILanguageService _LanguageService;
        private readonly IConfigurationService _ConfigurationService;
        private Configuration.Environment _CurrentEnvironment;

        /// <summary>
        /// The inner handler defaults to a plain HttpClientHandler; services not passed in are
        /// resolved from Splat here, so they must be registered before the handler is built.
        /// </summary>
        public HttpAuthenticationHandler(HttpMessageHandler innerHandler = null, IHttpHelper httpHelper = null, ILanguageService languageService = null, IConfigurationService configurationService = null) : base(innerHandler ?? new HttpClientHandler())
        {
            _HttpHelper = httpHelper ?? Locator.Current.GetService<IHttpHelper>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _ConfigurationService = configurationService ?? Locator.Current.GetService<IConfigurationService>();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Read on every send, so an environment switch applies to the next request without
            // rebuilding the handler.
            _CurrentEnvironment = _ConfigurationService.CurrentApiEnvironment();

            await Task.Delay(1).ConfigureAwait(false);

            if (_CurrentEnvironment == Configuration.Environment.Development)
            {
                // Only the host changes; scheme, port, path and query of the original request URI
                // are kept.
                var builder = new UriBuilder(request.RequestUri) { Host = new Uri(_ConfigurationService.GetApiEnvironment(Configuration.Environment.Development)).Host };

                request.RequestUri = builder.Uri;
            }

            if (_HttpHelper != null)
            {
                // A header named token marks a request that needs the bearer token; the marker is
                // removed afterwards even when no token is returned, so it never goes out with the
                // request.
                if (request.Headers.Contains("token"))
                {
                    var token = await _HttpHelper.GetTokenAsync();
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }

                    request.Headers.Remove("token");
                }
                else
                {
                    // Requests without the marker get basic credentials: the helper's bytes are
                    // Base64-encoded, and a null result leaves the request without Authorization.
                    var basicToken = _HttpHelper.GenerateBasicAuth(_CurrentEnvironment);
                    if (basicToken != null)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(basicToken));
                    }
                }
            }

            var lang = _LanguageService.GetCurrentLanguage();

            string language = null;
            // Indonesian maps to ID and English to EN; any other language leaves the value null.
            switch (lang)
            {
                case Language.Language.Indonesian:
                    language = "ID";
                    break;
                case Language.Language.English:
                    language = "EN";
                    break;
                default:
                    break;
            }
            request.Headers.Add("Accept-Language", language);

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
