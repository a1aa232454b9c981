/*
 * Sends a contact message through the information API after checking the required fields and
 * network access, and returns an observable of the server's alert text for a response that passes
 * its status check.
 */
using Lorvobex.ServiceBaseModule;
using Splat;
using System;
using System.Reactive.Linq;
using Lorvobex.Common;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Commons;
using QuabeDex.Data.Models;
using QuabeDex.Services.Articles;
using System.Linq;using Xamarin.Essentials;
using Lorvobex.Common.Models;

namespace QuabeDex.Services.Informations
{
    public class ContactUsService : IContactUsService
    {
        private readonly IApiService<IInformationApi> _ApiService;

        /// <summary>
        /// A passed service takes precedence; otherwise Splat's locator supplies the registered
        /// one.
        /// </summary>
        public ContactUsService(IApiService<IInformationApi> apiService = default)
        {
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IInformationApi>>();
        }

        public IObservable<string> SendMessage(string fullname, string email, string message, string phone, string address)
        {
            // Phone and address may be blank. Both checks throw when called, not inside the
            // returned observable.
            if (string.IsNullOrWhiteSpace(fullname) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(message))
                throw new NullReferenceException("fullname, email, and message can't be null");

            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();

            return _ApiService.UserInitiated
                              .SendMessage(fullname, email, message, phone, address)
                              .Select(x =>
                              {
                                  // A failing check throws inside the observable, so subscribers
                                  // see an error instead of text.
                                  x.EnsureSuccessAndValidStatusCode();
                                  // A missing alert or message gives an empty string, never null.
                                  return x.Alert?.Message ?? "";
                              });
        }
    }
}
