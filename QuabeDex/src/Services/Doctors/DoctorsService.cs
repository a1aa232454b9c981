/*
 * Searches doctors through the doctors API and collects the results in a keyed observable cache
 * that is exposed as Doctors. GetDoctors normalises the name filter and builds an Akavache
 * LocalMachine key from every filter. It then lets GetAndFetchLatest return the stored result
 * and/or call FetchDoctors. Each emitted list is merged into the cache for the requested page.
 * CanLoadMore follows the server's HasMorePage flag from fetched responses. Clear empties the
 * cache, for example before a new search replaces the current results.
 */
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Doctors;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using ReactiveUI;
using Splat;
using Lorvobex.Common.Models;
using QuabeDex.Extensions;

namespace QuabeDex.Services.Doctors
{
    public class DoctorsService : ReactiveObject, IDoctorsService, IDisposable
    {

        /// <summary>
        /// Keyed by Doctor.Id, so a doctor matched on several pages is held once.
        /// </summary>
        private readonly SourceCache<Doctor, long> _InternalSourceCache;
        private readonly IApiService<IDoctorsAPI> _ApiService;

        public DoctorsService(IApiService<IDoctorsAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IDoctorsAPI>>();
            _InternalSourceCache = new SourceCache<Doctor, long>(doctor => doctor.Id);
        }

        private IObservable<IEnumerable<Doctor>> FetchDoctors(int page, string searchByName, int? specialityId, int? hospitalId, string scheduleDay, int? perPage)
        {
            // This check runs only when Akavache calls the fetch delegate. A stored result for the
            // same filters may already have been delivered by then.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService.UserInitiated.GetDoctors(page, searchByName, specialityId, hospitalId, scheduleDay, perPage)
                 .Select(response =>
                 {
                     ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                     // Set only from network responses and raised by hand, because the
                     // auto-property does not notify.
                     CanLoadMore = response.Data.HasMorePage;
                     this.RaisePropertyChanged(nameof(CanLoadMore));
                     return response.Data.Items;
                 });
        }

        public IObservableCache<Doctor, long> Doctors { get { return _InternalSourceCache; } }

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetDoctors(int page = 1, string searchByName = null, int? specialityId = null, int? hospitalId = null, string scheduleDay = null, int? perPage = null)
        {
            // Blank or whitespace-only input becomes null, so it adds no name filter and gives an
            // empty name slot in the cache key.
            if (string.IsNullOrWhiteSpace(searchByName))
            {
                searchByName = null;
            }
            else
            {
                // A non-blank term is sent wrapped: "Ann" becomes "like(Ann)". The wrapped form is
                // also what goes into the cache key and the request.
                searchByName = "like(" + searchByName + ")";
            }

            // Every filter is part of the key, so each combination is stored separately. For
            // example, page 1 with only hospitalId 4 gives
            // "doctors?page=1&name=&speciliaty=&hospital=4&day=&perPage=".
            return BlobCache.LocalMachine.GetAndFetchLatest(
                $"doctors?page={page}&name={searchByName}&speciliaty={specialityId}&hospital={hospitalId}&day={scheduleDay}&perPage={perPage}",
                () => FetchDoctors(page, searchByName, specialityId, hospitalId, scheduleDay, perPage)).Select(x =>
                {
                    // Unlike the article services, the page is passed positionally here.
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                    return Unit.Default;
                });
        }

        public void Clear()
        {
            // This drops all cached doctors and changes nothing in the Akavache store.
            _InternalSourceCache.Clear();
        }

        #region IDIsposable
        #region deconstructor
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

        #endregion
    }
}
