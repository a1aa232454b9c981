using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Data.Models.Informations;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Informations
{
    /// <summary>
    /// Each Get method emits the locally cached value first, if there is one, and then the freshly
    /// fetched value, so subscribers can receive two emissions.
    /// </summary>
    public class InformationService : ReactiveObject, IInformationService
    {
        private readonly IApiService<IInformationApi> _ApiService;

        private readonly SourceCache<News, long> _InternalSourceCache;

        public IObservableCache<News, long> Insurance => _InternalSourceCache;

        public bool CanLoadMore { get; private set; }

        /// <summary>
        /// When no api service is passed, the one registered with the Splat locator is used.
        /// </summary>
        public InformationService(IApiService<IInformationApi> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IInformationApi>>();

            // Entries are keyed by Id, so the cache holds one item per id.
            _InternalSourceCache = new SourceCache<News, long>(insurance => insurance.Id);
        }

        public IObservable<WhyBelbelor> GetAboutUs()
        {
            return BlobCache
                   .LocalMachine
                   .GetAndFetchLatest("GetAboutUs", FetchAboutUs);
        }

        private IObservable<WhyBelbelor> FetchAboutUs()
        {
            // When offline, this throws before any request is made, so callers see
            // NoInternetException instead of a request failure. A cached value may already have
            // been emitted.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService
                   .UserInitiated
                   .GetAboutUs()
                   .Select(v => v.EnsureSuccessAndValidStatusCode());
        }

        public IObservable<IEnumerable<Service>> GetServiceCategory()
        {
            return BlobCache
                   .LocalMachine
                   .GetAndFetchLatest("GetServiceCategory", FetchServiceCategory);
        }
        
        private IObservable<IEnumerable<Service>> FetchServiceCategory()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService
                   .UserInitiated
                   .GetServiceCategory()
                   .Select(v => v.EnsureSuccessAndValidStatusCode()?.Items);
        }

        public IObservable<News> GetTermsAndConditions()
        {
            return BlobCache
                   .LocalMachine
                   .GetAndFetchLatest("terms-and-conditions", FetchTermsAndConditions);
        }

        private IObservable<News> FetchTermsAndConditions()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService
                   .UserInitiated
                   .GetTermsAndConditions()
                   .Select(x => x.EnsureSuccessAndValidStatusCode());
        }

        public IObservable<Unit> GetInsurance(int page = 1, int? perPage = null)
        {
            return BlobCache
                   .LocalMachine
                   .GetAndFetchLatest("insurance", () => FetchInsurance(page, perPage))
                   .Select(x => {
                _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                return Unit.Default;
            });
        }

        private IObservable<IEnumerable<News>> FetchInsurance(int page, int? perPage = null)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService
                   .UserInitiated
                   .GetInsurance(page, perPage)
                   .Select(x => {
                x.EnsureSuccessAndValidStatusCode();
                // Only a fetched response sets this; a cached emission leaves it unchanged. The
                // private setter raises no notification, so it is raised explicitly below.
                CanLoadMore = x.Data.HasMorePage;
                this.RaisePropertyChanged(nameof(CanLoadMore));

                return x.Data.Items;
            });
        }
        
        public IObservable<BaseResponse<object>> PostFormService(long serviceId,
                                                                 string fullName,
                                                                 string email,
                                                                 string mobile,
                                                                 string userId
                                                                 )
        {
            // This is not cached and has no connectivity check, so every call goes straight to the
            // API.
            return _ApiService
                   .UserInitiated
                   .SendFormService(serviceId,fullName,email,mobile,userId)
                   .Select(response => {
                       response.EnsureSuccessAndValidStatusCode();
                       return response;
                   });
        }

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
    }
}
