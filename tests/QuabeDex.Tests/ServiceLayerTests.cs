/*
 * Exercises the app's authentication, profile, doctor and news services against the shared API
 * server fixture. The constructor registers, in Splat's locator, an API client for each interface
 * bound to the fixture's URL, plus helper singletons, so a test can simply construct a service
 * with new. The tests cover a refused login raising the server's message, profile calls working
 * between login and logout, paging until CanLoadMore turns false, and news still present after an
 * offline fetch.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Common;
using Lorvobex.Configuration;
using Lorvobex.Language;
using Lorvobex.ServiceBaseModule;
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Services.Articles;
using QuabeDex.Services.Doctors;
using QuabeDex.Services.Profiles;
using Splat;
using Xamarin.Essentials;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The service layer's rules, through the app's services against the API stand-in.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class ServiceLayerTests
    {
        public ServiceLayerTests(ApiServerFixture server)
        {
            // As AppBootstrapper.RegisterServices does, for the services used here.
            var apiBaseUrl = server.ApiUrl;
            // Plain Register runs the factory on every lookup, so each resolve gets a new
            // ApiService. The lazy singletons below are created once, on first lookup, and then
            // shared.
            Locator.CurrentMutable.Register<IApiService<IAuthenticationApi>>(() => new ApiService<IAuthenticationApi>(apiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IDoctorsAPI>>(() => new ApiService<IDoctorsAPI>(apiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IArticlesAPI>>(() => new ApiService<IArticlesAPI>(apiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IProfileAPI>>(() => new ApiService<IProfileAPI>(apiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.RegisterLazySingleton<IHttpHelper>(() => new HttpHelper());
            Locator.CurrentMutable.RegisterLazySingleton<ILanguageService>(() => new LanguageService());
            Locator.CurrentMutable.RegisterLazySingleton<IConfigurationService>(() => new ConfigurationService());
            Locator.CurrentMutable.RegisterLazySingleton<ISettings>(() => new Settings());
        }

        [Fact]
        public async Task RefusedLoginRaisesTheServersMessage()
        {
            // A refused login surfaces as an ApiException that carries the server's own message
            // text.
            var failure = await Assert.ThrowsAsync<ApiException>(async () => await new AuthenticationService().Login("demo@quabedex.example", "wrong-password"));

            Assert.Equal("These credentials do not match our records.", failure.Message);
        }

        [Fact]
        public async Task LoginTokenIsSentUntilLogout()
        {
            // A fresh email on each run, so this registration does not clash with accounts from
            // earlier runs.
            var email = $"t{Guid.NewGuid():N}@quabedex.example";
            await new AuthenticationService().Register(email, "0811", "Test Patient", "secret1", "male", "Street 1", new DateTime(1990, 3, 7), false, null);
            var profiles = new ProfileService();

            // After SaveUser stores the login result, the profile call returns this account and
            // the settings report a login.
            await profiles.SaveUser(await new AuthenticationService().Login(email, "secret1"));

            Assert.Equal(email, (await profiles.GetMyProfile()).Email);
            Assert.True(Locator.Current.GetService<ISettings>().IsLogin);

            await profiles.Logout(false);

            Assert.False(Locator.Current.GetService<ISettings>().IsLogin);
            // After Logout(false) the same call is refused, and the failure must be one that
            // ValidationHelper treats as invalid credentials.
            var refused = await Assert.ThrowsAnyAsync<Exception>(async () => await profiles.GetMyProfile());
            Assert.True(ValidationHelper.IsInvalidCredentialException(refused));
        }

        [Fact]
        public async Task DoctorsPageUntilNoMorePage()
        {
            var all = new DoctorsService();
            // A page size of 100 fetches the whole list at once, and with everything in one page
            // CanLoadMore must be false.
            await all.GetDoctors(1, null, null, null, null, 100);
            Assert.False(all.CanLoadMore);

            var paged = new DoctorsService();
            var page = 1;
            await paged.GetDoctors(page, null, null, null, null, 2);
            Assert.True(paged.CanLoadMore);
            // The page < 100 bound stops the loop if CanLoadMore never turns false.
            while (paged.CanLoadMore && page < 100)
                await paged.GetDoctors(++page, null, null, null, null, 2);

            // With pages of two, 5 doctors make the last page fetched (5 + 1) / 2 = 3. Identical
            // sorted keys show that no doctor is lost or repeated across pages.
            Assert.Equal((all.Doctors.Count + 1) / 2, page);
            Assert.Equal(all.Doctors.Keys.OrderBy(x => x), paged.Doctors.Keys.OrderBy(x => x));
        }

        [Fact]
        public async Task CachedNewsStillShowOffline()
        {
            var online = new NewsService();
            await online.GetNews(1, 10);
            // The online load must return news, or the offline comparison would prove nothing.
            Assert.NotEqual(0, online.News.Count);

            var offline = new NewsService();
            // Network access is switched off, and the finally block turns it back on even if the
            // assertion fails.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                // Offline, the fetch throws NoInternetException, yet the new service still holds
                // the same news keys, as the comparison below checks.
                await Assert.ThrowsAsync<NoInternetException>(async () => await offline.GetNews(1, 10));
            }
            finally
            {
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }

            Assert.Equal(online.News.Keys.OrderBy(x => x), offline.News.Keys.OrderBy(x => x));
        }
    }
}
