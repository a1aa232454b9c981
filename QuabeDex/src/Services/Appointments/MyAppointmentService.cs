/*
 * Loads the user's appointments page by page from the appointment API, with a secure Akavache
 * cache in front, and keeps them in a DynamicData cache keyed by appointment Id that callers watch
 * through MyAppointments. GetMyAppointments hands FetchMyAppointments to GetAndFetchLatest under a
 * per-page key. Each list it gets, cached or fresh, is merged into the source cache with its page
 * number.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Linq;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Commons;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using DynamicData;
using Akavache;
using QuabeDex.Extensions;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Appointments
{
    public class MyAppointmentService : ReactiveObject, IMyAppointmentService, IDisposable
    {
        private readonly SourceCache<Appointment, long> _InternalSourceCache;
        private readonly IApiService<IAppointmentAPI> _ApiService;

        public MyAppointmentService(IApiService<IAppointmentAPI> apiService = null)
        {
            // An injected service is used as given; with the default null argument, the Splat
            // service locator supplies one.
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IAppointmentAPI>>();
            _InternalSourceCache = new SourceCache<Appointment, long>(appointment => appointment.Id);
        }

        private IObservable<IEnumerable<Appointment>> FetchMyAppointments(int page, int? perPage)
        {
            // Checked each time the fetch function runs, so an offline device gets
            // NoInternetException before any request is made.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            // Passes fixed filter and ascending-order arguments to the API, unlike the history
            // service.
            return _ApiService.UserInitiated.GetMyAppointments(page, perPage, "1|2", "asc")
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    // Updated only on a fresh network response, so a list replayed from the local
                    // cache leaves CanLoadMore as it was.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));

                    return response.Data.Items;
                });
        }

        public IObservableCache<Appointment, long> MyAppointments { get => _InternalSourceCache;  }
        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetMyAppointments(int page = 1, int? perPage = null)
        {
            // GetAndFetchLatest can emit twice, first any cached list for this key and then the
            // fetched one, which it stores; a null perPage gives a key like
            // my_appointments?page=1&perPage=.
            return BlobCache.Secure
                .GetAndFetchLatest($"my_appointments?page={page}&perPage={perPage}",
                    fetchFunc: () => FetchMyAppointments(page, perPage)
                )
                .Select(x =>
                {
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                    return Unit.Default;
                });
        }

        #region "IDisposable Support"

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InternalSourceCache?.Dispose();
            }
        }

        #endregion
    }
}
