/*
 * Loads hospitals, either paged or for one doctor, into a keyed in-memory cache exposed as
 * Hospitals, and looks up nearby hospitals without caching. GetHospitals reads through Akavache's
 * GetAndFetchLatest with a key built from the query. It can prepend an all-locations entry to the
 * first page, then passes each list with its page number to the cache-update extension.
 * FetchHospitals makes the request and picks the endpoint by whether a doctor Id is given, and
 * Clear empties the in-memory cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using QuabeDex.Resx;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Extensions;
using ReactiveUI;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Hospitals
{
    public class HospitalsService : ReactiveObject, IHospitalsService, IDisposable
    {
        readonly SourceCache<Hospital, long> _InternalSourceCache;
        readonly IApiService<IHospitalsAPI> _ApiService;

        public HospitalsService(IApiService<IHospitalsAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IHospitalsAPI>>();
            _InternalSourceCache = new SourceCache<Hospital, long>(hospital => hospital.Id);
        }

        private IObservable<IEnumerable<Hospital>> FetchHospitals(int? perPage = null, int? page = null, long? doctorId = null, bool availableOnly = false)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            // With a doctor Id the per-doctor endpoint is used and perPage, page and availableOnly
            // are not sent; this branch leaves CanLoadMore unchanged.
            if (!doctorId.HasValue)
            {
                return _ApiService.UserInitiated
                                  .GetHospitals(perPage, page, availableOnly)
                                  .Select(response =>
                                  {
                                      ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                                      CanLoadMore = response.Data.HasMorePage;
                                      this.RaisePropertyChanged(nameof(CanLoadMore));
                                      return response.Data.Items;
                                  });
            }
            else
            {
                return _ApiService.UserInitiated
                                  .GetHospitalsByDoctor(doctorId)
                                  .Select(response =>
                                  {
                                      // The value returned by the status check is used as the
                                      // hospital list itself.
                                      return ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                                  });
            }
        }

        public IObservableCache<Hospital, long> Hospitals => _InternalSourceCache;

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetHospitals(int? perPage = null, int? page = null, long? doctorId = null, bool availableOnly = false, bool includeAllHospitals = false)
        {
            // The key uses the raw page, so a null page and page 1 are stored under different keys
            // even though both update the cache as page 1; includeAllHospitals is not part of the
            // key.
            return BlobCache.LocalMachine
                    .GetAndFetchLatest($"hospitals?page={page}&perpage={perPage}&doctor={doctorId}&available_only={availableOnly}", () => FetchHospitals(perPage, page, doctorId, availableOnly))
                    .Select(x =>
                            {
                                // Assigning back to the captured page makes later emissions of the
                                // same call see 1 as well.
                                page = page ?? 1;

                                // The Id 0 entry is added after reading or fetching, so it never
                                // enters the blob cache and appears only at the head of the first
                                // page.
                                if(includeAllHospitals && page == 1)
                                {
                                    x = new[] { 
                                                new Hospital
                                                {
                                                    Id = 0,
                                                    Title = AppResources.ALL_LOCATION_TITLE_CAPS 
                                                } 
                                                }.Concat(x);
                                }

                                _InternalSourceCache.UpdateSourceCache(x, page.Value);
                                return Unit.Default;
                            });
        }

        public IObservable<IEnumerable<Hospital>> GetNearbyHospitals(double latitude, double longitude)
        {
            // No connectivity check or caching is involved here; the validated response's data is
            // returned as the result.
            return _ApiService.UserInitiated.GetNearbyHospitals(latitude, longitude)
                                 .Select(response =>
                                 {
                                     ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                                     return response.Data;
                                 });
        }

        /// <summary>
        /// Removes all hospitals from the in-memory cache only; entries stored by Akavache stay.
        /// </summary>
        public void Clear() => _InternalSourceCache.Clear();

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _InternalSourceCache?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
