/*
 * Loads pages of doctors available for appointments into a keyed in-memory cache, which callers
 * observe through Doctors. GetDoctors builds a key from the query and lets Akavache's
 * GetAndFetchLatest emit any stored result and then the fetched one. It passes each emitted list,
 * with its page number, to the cache-update extension. FetchDoctors makes the network request and
 * sets CanLoadMore from each response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using ReactiveUI;
using Akavache;
using Lorvobex.ServiceBaseModule;
using Splat;
using Lorvobex.Common.Models;
using Lorvobex.Common;
using Xamarin.Essentials;

namespace QuabeDex.Services.Doctors
{
    public class DoctorsAppointmentService : ReactiveObject, IDoctorsAppointmentService, IDisposable
    {
        readonly SourceCache<Doctor, long> _InternalSourceCache;
        readonly IApiService<IDoctorsAPI> _ApiService;

        public DoctorsAppointmentService(IApiService<IDoctorsAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IDoctorsAPI>>();

            // Keying by Id gives one cache entry per doctor Id.
            _InternalSourceCache = new SourceCache<Doctor, long>(doctor => doctor.Id);

        }

        private IObservable<IEnumerable<Doctor>> FetchDoctors(int page, string searchByName, int? specialityId, int? hospitalId, int? perPage)
        {
            // The check runs when the fetch function is invoked, so with no network the exception
            // is thrown there rather than delivered through the returned observable.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated
                              .GetDoctorsForAppointment(page, searchByName, specialityId, hospitalId, perPage, true)
                              .Select(response =>
                              {
                                  ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                                  // CanLoadMore has a plain private setter, so the change is
                                  // raised by hand; it changes only on network responses, not on
                                  // stored emissions.
                                  CanLoadMore = response.Data.HasMorePage;
                                  this.RaisePropertyChanged(nameof(CanLoadMore));
                                  return response.Data.Items;
                              });
        }

        public IObservableCache<Doctor, long> Doctors => _InternalSourceCache;

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetDoctors(int page = 1, string searchByName = null, int? specialityId = null, int? hospitalId = null, int? perPage = null)
        {
            // Blank or whitespace names become null, which leaves the filter and the key's name
            // part empty; otherwise a name such as "ann" is sent as "like(ann)".
            if (string.IsNullOrWhiteSpace(searchByName))
            {
                searchByName = null;
            }
            else
            {
                searchByName = "like(" + searchByName + ")";
            }

            return BlobCache.LocalMachine
                     .GetAndFetchLatest($"doctors_appointment?page={page}&name={searchByName}&speciliaty={specialityId}&hospital={hospitalId}&perPage={perPage}", () => FetchDoctors(page, searchByName, specialityId, hospitalId, perPage))
                    .Select(x =>
                            {
                                // This can run twice per call, once for stored data and once for
                                // fetched data, and the page number goes along with each list.
                                _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);

                                return Unit.Default;
                            });
        }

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
