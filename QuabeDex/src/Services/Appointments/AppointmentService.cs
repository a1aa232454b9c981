/*
 * Reads appointment details and submits appointment ratings through the appointment API client.
 * Detail reads go either straight to the API or through Akavache's secure cache under the key
 * "appointment/{id}". Both read paths share one private fetch that checks connectivity first and
 * runs each response through the status check.
 */
using System;
using System.Reactive.Linq;
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Appointments;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Appointments
{
    public class AppointmentService : IAppointmentService
    {
        private readonly IApiService<IAppointmentAPI> _ApiService;

        /// <summary>
        /// When no client is passed, one is resolved from Splat's service locator, so it must be
        /// registered there before construction.
        /// </summary>
        public AppointmentService(IApiService<IAppointmentAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IAppointmentAPI>>();
        }

        private IObservable<Appointment> FetchDetailAppointment(string appointmentId)
        {
            // The check runs when the fetch is built, not on subscribe, so with the cache off the
            // exception escapes GetDetailAppointment itself.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetDetailAppointment(appointmentId)
                              .Select(response =>
                              {
                                  return response.EnsureSuccessAndValidStatusCode();
                              });
        }

        public IObservable<Appointment> GetDetailAppointment(string appointmentId, bool withCache = true)
        {
            if (withCache)
            {
                // GetAndFetchLatest can emit twice: a cached copy first if one exists, then the
                // fresh result, which replaces it. For id "42" the key is "appointment/42".
                return BlobCache.Secure.GetAndFetchLatest($"appointment/{appointmentId}", () =>
                    FetchDetailAppointment(appointmentId));
            }

            return FetchDetailAppointment(appointmentId);
        }

        public IObservable<string> GiveRating(string appointmentId, int rating, int? ratingHospital, string comment)
        {
            return _ApiService.UserInitiated.RatingAppointment(appointmentId, rating, ratingHospital, comment)
                              .Select(response =>
                              {
                                  response.EnsureSuccessAndValidStatusCode();
                                  return response.Alert.Message;
                              });
        }
    }
}
