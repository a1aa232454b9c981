/*
 * Builds URLs on the host that GetApiEnvironment returns for the current environment and opens
 * them in the device browser. One URL is a self-screening survey prefilled with device and profile
 * details. The other is a video consultation page that signs the user in when a token is
 * available. OpenSurvey clears and reuses one StringBuilder for the path and then the query, so
 * each build must finish before the next starts.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Xamarin.Essentials;
using Lorvobex.Configuration;
using Lorvobex.Language;
using Lorvobex.ServiceBaseModule;
using Splat;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using ParseExtension = QuabeDex.Extensions.ParseExtension;
using ReactiveUI;

namespace QuabeDex.Services.WebView
{
    public class OpenWebView : IOpenWebView
    {
        private readonly ILanguageService _LanguageService;
        private readonly IConfigurationService _ConfigurationService;
        private readonly IHttpHelper _HttpHelper;
        private readonly StringBuilder _StrBuilder;

        public OpenWebView(
            ILanguageService languageService = null,
            IConfigurationService configurationService = null,
            IHttpHelper httpHelper = null)
        {
            _LanguageService = languageService ?? Splat.Locator.Current.GetService<ILanguageService>();
            _ConfigurationService = configurationService ?? Splat.Locator.Current.GetService<IConfigurationService>();
            _HttpHelper = httpHelper ?? Splat.Locator.Current.GetService<IHttpHelper>();
            _StrBuilder = new StringBuilder();
        }

        public IObservable<Unit> OpenSurvey(Patient profile)
        {
            _StrBuilder.Clear();
            System.UriBuilder uri = new System.UriBuilder(_ConfigurationService.GetApiEnvironment(_ConfigurationService.CurrentApiEnvironment(), true))
            {
                // The path segment depends only on the current language: Language.Indonesian yields
                // "id", any other language yields "en", e.g.
                // "en/websurvey/self-screening-covid-19".
                Path = _StrBuilder.Append((_LanguageService.GetCurrentLanguage() == Language.Indonesian) ? "id" : "en").Append("/websurvey/self-screening-covid-19").ToString()
            };

            // The builder is cleared again because it still holds the path; without this the query
            // would begin with the path text.
            _StrBuilder.Clear();
            // The device id is always sent, and each profile field is added only when it is
            // non-null. A null profile yields just "device_id=<id>"; with FirstName and Email set
            // the query becomes "device_id=<id>&name=<full name>&email=<email>".
            _StrBuilder.Append("device_id=").Append(_ConfigurationService.GetDeviceId());
            // The name depends only on FirstName being non-null, and LastName is passed to
            // ToFullName even when it is null.
            if (profile?.FirstName != null)
            {
                _StrBuilder.Append("&name=").Append(ParseExtension.ToFullName(profile.FirstName, profile.LastName));
            }
            if (profile?.Email != null)
            {
                _StrBuilder.Append("&email=").Append(profile.Email);
            }
            if (profile?.Mobile != null)
            {
                _StrBuilder.Append("&phone=").Append(profile.Mobile);
            }
            uri.Query = _StrBuilder.ToString();

            // StartAsync begins opening the browser as soon as OpenSurvey is called and emits Unit
            // when the launch task completes.
            return Observable.StartAsync(() => Browser.OpenAsync(uri.Uri, BrowserLaunchMode.SystemPreferred));
        }

        /// <summary>
        /// Fetches a token, then switches to the main thread before building the URL and launching
        /// the browser.
        /// </summary>
        public IObservable<Unit> OpenVideoConsultation() => _HttpHelper.GetTokenAsync()
            .ToObservable()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(x => new UriBuilder(_ConfigurationService.GetApiEnvironment(_ConfigurationService.CurrentApiEnvironment(), true))
            {
                // Without a token the user lands on the language-specific page, for example
                // "/en/teleophthalmology". With a token the path is "/force-login-by-bearer" and
                // the token is passed as the bearer query value.
                Path = string.IsNullOrEmpty(x) ? $"/{ (_LanguageService.GetCurrentLanguage() == Language.Indonesian ? "id" : "en") }/teleophthalmology" : "/force-login-by-bearer",
                Query = string.IsNullOrEmpty(x) ? null : $"bearer={ x }"
            })
            .Select(x => Browser.OpenAsync(x.Uri))
            .Select(_ => Unit.Default);
    }
}
