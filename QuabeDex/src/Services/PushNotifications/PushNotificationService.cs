/*
 * Saves a push token on the device, then registers it with the backend through the user-initiated
 * API client. The stored token can be read back as an observable.
 */
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;
using QuabeDex.Commons;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using Splat;

namespace QuabeDex.Services.PushNotifications
{
    public class PushNotificationService : IPushNotificationService
    {
        private const string FIREBASE_TOKEN_KEY = "firebaseToken";
        private readonly IApiService<IPushNotificationApi> _ApiService;

        public PushNotificationService(IApiService<IPushNotificationApi> apiService = null)
        {
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IPushNotificationApi>>();
        }

        public IObservable<User> RegisterToken(string token)
        {
            // The token is saved before the request, so GetToken returns it even if the
            // registration call fails.
            Preferences.Set(FIREBASE_TOKEN_KEY, token);

            return _ApiService.UserInitiated.RegisterPushToken(token)
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }

        /// <summary>
        /// Emits the currently stored value once, or the empty-string default if no token was ever
        /// saved.
        /// </summary>
        public IObservable<string> GetToken() => Observable.Return(Preferences.Get(FIREBASE_TOKEN_KEY, string.Empty));
    }
}
