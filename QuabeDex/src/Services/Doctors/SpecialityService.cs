/*
 * Loads doctor specialities into a keyed observable cache that is exposed as Specialities. When
 * asked, it puts a synthetic "all specialities" entry ahead of the first page. GetSpecialities
 * reads and refreshes a LocalMachine Akavache entry keyed by page. It passes FetchSpecialists as
 * the fetch delegate, which calls the API with perPage before page. The synthetic entry is added
 * inside the Select after GetAndFetchLatest, so stored and fetched emissions both receive it.
 * CanLoadMore is updated only from fetched responses. Clear empties the cache.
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
using Splat;
using ReactiveUI;
using Lorvobex.Common.Models;
using QuabeDex.Resx;
using QuabeDex.Extensions;

namespace QuabeDex.Services.Doctors
{
    public class SpecialityService : ReactiveObject, ISpecialityService, IDisposable
    {

        /// <summary>
        /// Keyed by Speciality.Id; the synthetic entry uses Id 0, so it occupies that key.
        /// </summary>
        private readonly SourceCache<Speciality, long> _InternalSourceCache;
        private readonly IApiService<IDoctorsAPI> _ApiService;

        public SpecialityService(IApiService<IDoctorsAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IDoctorsAPI>>();
            _InternalSourceCache = new SourceCache<Speciality, long>(speciality => speciality.Id);
        }

        private IObservable<IEnumerable<Speciality>> FetchSpecialists(int? perPage = null, int? page = null)
        {
            // This is thrown from the fetch delegate when Akavache invokes it, not when
            // GetSpecialities is called.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();

            // The API takes perPage first, then page, which matches this method's parameter order.
            return _ApiService.UserInitiated.GetSpecialiast(perPage, page)
                 .Select(response =>
                 {
                     ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                     // The private setter does not notify, so the change is raised explicitly for
                     // bound views.
                     CanLoadMore = response.Data.HasMorePage;
                     this.RaisePropertyChanged(nameof(CanLoadMore));
                     return response.Data.Items;
                 });
        }

        public IObservableCache<Speciality, long> Specialities { get { return _InternalSourceCache; } }

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetSpecialities(int? perPage = null, int? page = null, bool includeAllSpecialities = false)
        {
            // The key depends only on page, and a null page formats as empty: "specialist?page=".
            // That key differs from "specialist?page=1" even though both are treated as page 1
            // below.
            return BlobCache.LocalMachine.GetAndFetchLatest(
                $"specialist?page={page}",
                () => FetchSpecialists(perPage, page)).Select(x =>
                {
                    // A null page is treated as page 1, so the synthetic entry is also added when
                    // no page is given.
                    page = page ?? 1;
                    if (includeAllSpecialities && page==1)
                    {
                        // This prepends an entry with Id 0 and the localised "all" title. It comes
                        // first only on page 1 and only when includeAllSpecialities is true.
                        x = new List<Speciality>()
                        {
                            new Speciality()
                            {
                                Id = 0,
                                Title = AppResources.ALL_SPECIALIZATION_TITLE_CAPS
                            }
                        }.Concat(x);
                    }
                    // Unlike the other services, this uses UpdateSourceCache rather than
                    // UpdateSourceCacheUsingUpdatedAt.
                    _InternalSourceCache.UpdateSourceCache(x,page: page ?? 1);
                    return Unit.Default;
                });
        }

        public void Clear()
        {
            // This removes every cached speciality, including the synthetic Id 0 entry.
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
