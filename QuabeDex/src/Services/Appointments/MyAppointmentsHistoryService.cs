/*
 * Pages through past appointments from the appointment API in descending order, caching each page
 * in the secure Akavache blob cache and merging it into a DynamicData cache keyed by Id that
 * callers observe through MyAppointmentsHistory. GetMyAppointmentsHistory supplies
 * FetchMyAppointmentsHistory as the fetch function, and each emitted list is merged together with
 * its page number. The network fetch refreshes CanLoadMore from the response's HasMorePage flag.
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
    public class MyAppointmentsHistoryService : ReactiveObject, IMyAppointmentHistoryService, IDisposable
    {
        private readonly SourceCache<Appointment, long> _InternalSourceCache;
        private readonly IApiService<IAppointmentAPI> _ApiService;

        public MyAppointmentsHistoryService(IApiService<IAppointmentAPI> apiService = null)
        {
            // With no service passed in, one is resolved from the Splat locator.
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IAppointmentAPI>>();
            _InternalSourceCache = new SourceCache<Appointment, long>(appointment => appointment.Id);
        }

        private IObservable<IEnumerable<Appointment>> FetchMyAppointmentsHistory(int page, int? perPage)
        {
            // Runs only when the blob cache calls the fetch function, so cached pages can still be
            // shown while offline.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            // Same API call as the upcoming-appointments service, but with a different fixed
            // filter string and descending order.
            return _ApiService.UserInitiated.GetMyAppointments(page, perPage, "3|4", "desc")
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    // Raised by hand because the setter is a plain auto-property that sends no
                    // change notice itself.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));

                    return response.Data.Items;
                });
        }

        public IObservableCache<Appointment, long> MyAppointmentsHistory { get => _InternalSourceCache; }
        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetMyAppointmentsHistory(int page = 1, int? perPage = null)
        {
            // The cache key differs from the upcoming-appointments key, so the two services never
            // read each other's pages; the subscriber may see a cached emission before the fresh
            // one.
            return BlobCache.Secure
               .GetAndFetchLatest($"my_appointments_history?page={page}&perPage={perPage}",
                   fetchFunc: () => FetchMyAppointmentsHistory(page, perPage)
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
