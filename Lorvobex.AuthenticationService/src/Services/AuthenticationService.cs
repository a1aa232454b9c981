/*
 * Implements the authentication facade. Email login, registration and password reset go through
 * the Refit API client, while Facebook and Google sign-in are handed to separate login services.
 * Dependencies come from constructor arguments or, when an argument is omitted, from the Splat
 * locator. API results are projected either to the user payload or to the server's alert message,
 * with EnsureSuccessStatusCode applied first.
 */
using System;
using System.Reactive.Linq;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Common.Helpers;
using Lorvobex.ServiceBaseModule;
using Splat;

namespace Lorvobex.AuthenticationService.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IApiService<IAuthenticationApi> _ApiService;
        private readonly IFacebookLoginService _FacebookLoginService;
        private readonly IGoogleLoginService _GoogleLoginService;

        /// <summary>
        /// Each null argument is resolved from Locator.Current at construction time. If nothing is
        /// registered, the field stays null and the failure appears only when a method uses it.
        /// </summary>
        public AuthenticationService(IApiService<IAuthenticationApi> apiService = null,
            IFacebookLoginService facebookLoginService = null, IGoogleLoginService googleLoginService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IAuthenticationApi>>();
            _FacebookLoginService = facebookLoginService ?? Locator.Current.GetService<IFacebookLoginService>();
            _GoogleLoginService = googleLoginService ?? Locator.Current.GetService<IGoogleLoginService>();
        }

        public IObservable<Account> FacebookLogin()
        {
            // A fixed permission set is requested: the basic profile plus the email address.
            var permissions = new[] {"public_profile", "email"};

            return _FacebookLoginService.Login(permissions);
        }

        public IObservable<string> ForgotPassword(string email)
        {
            return _ApiService
                .UserInitiated
                .ForgotPassword(email)
                .Select(x =>
                {
                    // This is called for its check only; its return value is dropped and the alert
                    // text is emitted instead.
                    x.EnsureSuccessStatusCode();
                    // This is null when the response has no alert, so subscribers can receive
                    // null.
                    return x.Alert?.Message;
                });
        }

        public IObservable<Account> GoogleLogin()
        {
            return _GoogleLoginService.Login();
        }

        public IObservable<User> Login(string email, string password)
        {
            // The result of EnsureSuccessStatusCode is the emitted User, so callers never see the
            // BaseResponse wrapper.
            return _ApiService.UserInitiated
                .Login(email, password)
                .Select(x => x.EnsureSuccessStatusCode());
        }

        public IObservable<string> Register(string email, string phoneNumber, string fullName, string password, string gender,
            string address, DateTime? dateOfBirth, bool isSubscribeNewsLetter, string referralCode)
        {
            // This stays null when no date is given and is then passed on as null.
            string parsedDateOfBirth = null;

            if (dateOfBirth.HasValue)
            {
                // A fixed pattern with invariant culture gives the same text on any device locale;
                // for example, 5 March 1990 becomes 1990-03-05.
                parsedDateOfBirth = dateOfBirth.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }

            // The password is passed twice to fill both password and password_confirmation. The
            // newsletter flag becomes the literal text true or false.
            return _ApiService
                .UserInitiated
                .Register(fullName, email, phoneNumber, password, password, gender, address, parsedDateOfBirth,
                    isSubscribeNewsLetter ? "true" : "false", referralCode)
                .Select(x =>
                {
                    x.EnsureSuccessStatusCode();
                    return x.Alert?.Message;
                });
        }

        public IObservable<Lorvobex.Common.Models.BaseResponse<object>> ResendForgotPasswordVerification(string email)
        {
            // Unlike the other calls, this returns the raw response without any success check.
            return _ApiService.UserInitiated.ResendForgotPasswordVerification(email);
        }

        public IObservable<object> TestConnection()
        {
            // The identity Select only retypes each response as object.
            return _ApiService
                .UserInitiated
                .TestConnection()
                .Select(x => x);
        }
    }
}
