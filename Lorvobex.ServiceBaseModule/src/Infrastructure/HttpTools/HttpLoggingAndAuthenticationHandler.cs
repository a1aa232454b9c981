/*
 * Delegating handler with the same development host swap and Accept-Language step as
 * HttpAuthenticationHandler, plus three differences. It leaves credentials alone when the request
 * already carries Authorization. It can send basic and bearer credentials together. It reads
 * text-like request and response bodies as strings around the inner call. The text test looks only
 * at Content-Type values, matched against a fixed list of fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class HttpLoggingAndAuthenticationHandler : DelegatingHandler
    {
        private readonly IHttpHelper _HttpHelper;
        private readonly ILanguageService _LanguageService;
        private readonly IConfigurationService _ConfigurationService;
        private Configuration.Environment _CurrentEnvironment;

        /// <summary>
        /// Lowercase fragments matched as substrings of the Content-Type value, so json matches
        /// application/json and text matches text/plain.
        /// </summary>
        private readonly string[] _Types = { "html", "text", "xml", "json", "txt" };

        public HttpLoggingAndAuthenticationHandler(HttpMessageHandler innerHandler = null, IHttpHelper httpHelper = null, ILanguageService languageService = null, IConfigurationService configurationService = null) : base(innerHandler ?? new HttpClientHandler())
        {
            _HttpHelper = httpHelper ?? Locator.Current.GetService<IHttpHelper>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _ConfigurationService = configurationService ?? Locator.Current.GetService<IConfigurationService>();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _CurrentEnvironment = _ConfigurationService.CurrentApiEnvironment();

            await Task.Delay(1).ConfigureAwait(false);

            if (_CurrentEnvironment == Configuration.Environment.Development)
            {
                // Only the host is replaced, taken from the development API address; the rest of
                // the request URI stays.
                var builder = new UriBuilder(request.RequestUri) { Host = new Uri(_ConfigurationService.GetApiEnvironment(Configuration.Environment.Development)).Host };

                request.RequestUri = builder.Uri;
            }

            // A caller-supplied Authorization header wins, and none of the credential logic below
            // runs in that case.
            if (!request.Headers.Contains("Authorization"))
            {
                if (_HttpHelper != null)
                {
                    // The token header is only a marker for bearer auth and is removed before
                    // sending, whether or not a token came back.
                    if (request.Headers.Contains("token"))
                    {
                        var token = await _HttpHelper.GetTokenAsync();
                        if (!string.IsNullOrWhiteSpace(token))
                        {
                            // Hosts containing "development" get basic (when available) and bearer
                            // credentials in one header; TryAddWithoutValidation is needed because this combined
                            // value is not a single scheme and parameter.
                            if (request.RequestUri.Host.Contains("development"))
                            {
                                var basicAuth = _HttpHelper.GenerateBasicAuth(_CurrentEnvironment);
                                request.Headers.TryAddWithoutValidation("Authorization", basicAuth != null ? "Basic " + Convert.ToBase64String(basicAuth) + ",Bearer " + token : "Bearer " + token);
                            }
                            else
                            {
                                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                            }
                        }

                        request.Headers.Remove("token");
                    }
                    else
                    {
                        // Without the marker, the helper's basic bytes are Base64-encoded into the
                        // header; a null result adds nothing.
                        var basicToken = _HttpHelper.GenerateBasicAuth(_CurrentEnvironment);
                        if (basicToken != null)
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(basicToken));
                        }
                    }
                }
            }

            var lang = _LanguageService.GetCurrentLanguage();

            string language = null;
            // ID for Indonesian, EN for English, null for any other language.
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

            if (request.Content != null)
            {
                // Request headers are checked as well as content headers; StringContent counts as
                // text whatever its Content-Type says.
                if (request.Content is StringContent || IsTextBasedContentType(request.Headers) || IsTextBasedContentType(request.Content.Headers))
                {
                    await request.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.Content != null)
            {
                // Same text test on the response; the body is read but the string is not kept, and
                // the response is returned as received.
                if (response.Content is StringContent || IsTextBasedContentType(response.Headers) || IsTextBasedContentType(response.Content.Headers))
                {
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// Joins all Content-Type values with spaces and lowercases them, then tests each fragment.
        /// For application/json; charset=utf-8 the json fragment matches and the result is true,
        /// while a missing header gives false.
        /// </summary>
        private bool IsTextBasedContentType(HttpHeaders headers)
        {
            IEnumerable<string> values;
            if (!headers.TryGetValues("Content-Type", out values))
                return false;
            var header = string.Join(" ", values).ToLowerInvariant();

            return _Types.Any(header.Contains);
        }
    }
}
