/*
 * Loads hospital details through the Akavache local cache, emitting any stored copy and then a
 * fresh copy fetched from the API under a per-hospital key.
 */
using System;
using System.Reactive.Linq;
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Hospitals;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using Splat;
using Xamarin.Essentials;
namespace QuabeDex.Services.Hospitals
{
    public class HospitalService : IHospitalService
    {
        private readonly IApiService<IHospitalsAPI> _ApiService = null;

        public HospitalService(IApiService<IHospitalsAPI> apiService = null)
        {
            // A null argument resolves the service from the Splat locator instead.
            this._ApiService = apiService ?? Locator.Current.GetService<IApiService<IHospitalsAPI>>();
        }
        private IObservable<Hospital> FetchDetailHospital(long hospitalId)
        {
            // With no network access this throws before any request is made.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService.UserInitiated.GetDetailHospital(hospitalId).Select(x => ValidationHelper.EnsureSuccessAndValidStatusCode(x));
        }

        public IObservable<Hospital> GetDetailHospital(long hospitalId)
        {
            // Subscribers may get two values, the cached one and then the latest; hospital 42 uses
            // key "hospital/42".
            return BlobCache.LocalMachine.GetAndFetchLatest(
                fetchFunc: () => FetchDetailHospital(hospitalId),
                key: $"hospital/{hospitalId}"
                );
        }
    }
}
