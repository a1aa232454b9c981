/*
 * Implements profile operations over an API service, Akavache's secure blob cache and
 * Xamarin.Essentials secure storage. Reads go through GetAndFetchLatest so a cached value can
 * appear before the server's. The patient and loyalty reads first load the user cached under
 * "profile" to get its PatientId, so SaveUser must have run earlier. Server calls check
 * connectivity up front and throw NoInternetException directly rather than through the observable.
 * Logout clears what SaveUser set: the secure cache, stored secrets and the IsLogin flag.
 */
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using Plugin.Media.Abstractions;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.ServiceBaseModule;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;
using Lorvobex.Common;
using Refit;

namespace QuabeDex.Services.Profiles
{
    public class ProfileService : IProfileService, IEnableLogger
    {
        private readonly IApiService<IProfileAPI> _ApiService;
        private readonly ISettings _Settings;

        /// <summary>
        /// Both dependencies are optional; a null argument falls back to the Splat locator, so
        /// tests can pass substitutes while other callers pass nothing.
        /// </summary>
        public ProfileService(IApiService<IProfileAPI> apiService = null,
                      ISettings settings = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IProfileAPI>>();
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
        }

        IObservable<User> FetchMyProfile()
        {
            // The connectivity check runs when this method is called, so when offline the
            // exception goes straight to whoever invoked it, including the fetch delegate given to
            // GetAndFetchLatest, instead of arriving as OnError.
            if(Connectivity.NetworkAccess != NetworkAccess.None)
                return this._ApiService
                       .UserInitiated
                       .GetMyProfile()
                       .Select(response =>
                       {
                           // The response check runs inside Select before Data is read, so
                           // anything it throws becomes an error of the returned sequence.
                           response
                           .EnsureSuccessAndValidStatusCode();

                           return response.Data;
                       });
            else
                throw new NoInternetException();
        }

        IObservable<IEnumerable<Patient>> FetchPatientList()
        {
            if(Connectivity.NetworkAccess != NetworkAccess.None)
                return this._ApiService
                       .UserInitiated
                       .GetPatients()
                       .Select(response =>
                       {
                           response
                           .EnsureSuccessAndValidStatusCode();

                           return response.Data;
                       });
            else
                throw new NoInternetException();
        }

        IObservable<Patient> FetchDetailPatient(string patientId)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
                return this._ApiService
                       .UserInitiated
                       .GetPatient(patientId)
                       .Select(response =>
                       {
                           response
                           .EnsureSuccessAndValidStatusCode();

                           return response.Data;
                       });
            else
                throw new NoInternetException();
        }

        IObservable<PatientLoyalty> FetchDetailPatientLoyalty(string patientId)
        {
            // The patient id is wrapped in a PatientCode object for this endpoint, unlike
            // GetPatient, which takes the raw string.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
                return this._ApiService
                       .UserInitiated
                       .GetPatientLoyalty(new PatientCode(patientId))
                       .Select(response =>
                       {
                           response
                           .EnsureSuccessAndValidStatusCode();

                           return response.Data;
                       });
            else
                throw new NoInternetException();
        }

        public IObservable<User> GetMyProfile(bool fromCacheOnly = false)
        {
            // This local function shadows the public method's name and reads only the secure cache
            // entry "profile", which errors if nothing has been stored there.
            IObservable<User> GetMyProfile()
            {
                return BlobCache
                       .Secure
                       .GetObject<User>("profile");
            }

            if (fromCacheOnly)
                return GetMyProfile();

            // GetAndFetchLatest emits the cached User first if one exists, then the fetched one,
            // and stores the fetched value under the same key, so subscribers can receive two
            // values.
            return BlobCache
                   .Secure
                   .GetAndFetchLatest(
                       "profile",
                       () => this.FetchMyProfile());
        }

        public IObservable<Unit> SaveUser(User user)
        {
            // The profile is written without waiting, so the returned observable can complete
            // before the cache write does.
            BlobCache
                .Secure
                .InsertObject("profile", user)
                .Subscribe();

            // IsLogin is set before the token check, so a user with a blank AccessToken still
            // counts as logged in.
            this._Settings.IsLogin = true;

            if(string.IsNullOrWhiteSpace(user.AccessToken))
            {
                return Observable.Return(Unit.Default);
            }

            // The catch sees only exceptions thrown synchronously by SetAsync; a failure of the
            // returned task reaches the subscriber instead.
            try
            {
                return SecureStorage
                       .SetAsync("token_key", user.AccessToken)
                       .ToObservable();
            }
            catch (Exception)
            {
                // The fallback keeps the token in the encrypted blob cache under the same key
                // name.
                return BlobCache
                       .Secure
                       .InsertObject("token_key", user.AccessToken);
            }
        }

        public IObservable<Patient> GetMyFullProfileFromPatient(bool fromCacheOnly = false)
        {
            IObservable<Patient> FetchMyPatient()
            {
                // Two steps are chained here: the cached user supplies PatientId, then the patient
                // is fetched from the server, and a missing cached profile fails the whole chain.
                return this.GetMyProfile(true)
                           .SelectMany(user => this.FetchDetailPatient(user.PatientId));
            }

            // With fromCacheOnly, "full_profile" is not read; only the user comes from cache, and
            // the patient is still fetched online.
            if (fromCacheOnly)
                return FetchMyPatient();

            return BlobCache
                   .Secure
                   .GetAndFetchLatest(
                       "full_profile",
                       FetchMyPatient);
        }

        public IObservable<PatientLoyalty> GetMyFullProfileFromPatientLoyalty(bool fromCacheOnly = false)
        {
            IObservable<PatientLoyalty> FetchMyPatientLoyalty()
            {
                // Follows the same steps as the patient read, but against the loyalty endpoint and
                // the "full_profile_loyalty" key.
                return this.GetMyProfile(true)
                           .SelectMany(user => this.FetchDetailPatientLoyalty(user.PatientId));
            }

            if (fromCacheOnly)
                return FetchMyPatientLoyalty();

            return BlobCache
                   .Secure
                   .GetAndFetchLatest(
                       "full_profile_loyalty",
                       FetchMyPatientLoyalty);
        }

        public IObservable<string> SaveMyProfile(string firstName,
                                                 string lastName,
                                                 string email,
                                                 string mobile,
                                                 DateTimeOffset? dateOfBirth,
                                                 string address,
                                                 string gender,
                                                 string profilePicture = null,
                                                 string ktpPicture = null)
        {
            // The connectivity check runs before the cached user is read, so an offline call
            // throws even though the user lookup is local.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
                return GetMyProfile(true)
                       .SelectMany(user =>
                       this._ApiService
                           .Speculative
                           .UpdatePatient(
                            user.PatientId,
                            firstName,
                            lastName,
                            email,
                            mobile,
                            dateOfBirth.ToServerDate(),
                            address,
                            gender,
                            profilePicture,
                            ktpPicture))
                       .Select(x =>
                       {
                           x.EnsureSuccessAndValidStatusCode();

                           // The result is the response's alert message rather than updated
                           // patient data, and neither cached profile entry is refreshed here.
                           return x.Alert.Message;
                       });
            else
                throw new NoInternetException();
        }

        public IObservable<string> ChangePassword(string oldPassword,
                                                  string newPassword)
        {
            if(Connectivity.NetworkAccess != NetworkAccess.None)
                return _ApiService
                       .UserInitiated
                       .ChangePassword(oldPassword,
                                newPassword,
                                newPassword)
                       .Select(x =>
                       {
                           x.EnsureSuccessAndValidStatusCode();

                           // A null message becomes an empty string, so subscribers always get a
                           // non-null value.
                           return x.Alert.Message ?? "";
                       });
            else
                throw new NoInternetException();
        }

        public IObservable<string> Logout(bool bypassError)
        {
            // LogoutFromServer runs immediately; when offline, its NoInternetException is thrown
            // here, before the Catch below is attached, so bypassError does not cover that case.
            IObservable<string> res = LogoutFromServer();

            if (bypassError)
            {
                // With bypassError, a server failure is logged and its message becomes the result,
                // so the local cleanup below still runs; without it, a failure skips all cleanup
                // and IsLogin stays true.
                res = res.Catch<string, Exception>(ex =>
                {
                    this.Log().Error("ProfileService/LogoutFromServer", ex);
                    return Observable.Return(ex.Message);
                });
            }

            // The secure cache is invalidated first and the server message is carried through;
            // only after that are secure storage and IsLogin cleared.
            return res.SelectMany(x => BlobCache
                                       .Secure
                                       .InvalidateAll()
                                       .Select(v => x))
                      .Do(x =>
                      {
                          SecureStorage
                          .RemoveAll();

                          _Settings.IsLogin = false;
                      });
        }

        IObservable<string> LogoutFromServer()
        {
            if(Connectivity.NetworkAccess != NetworkAccess.None)
                return _ApiService
                        .UserInitiated
                        .Logout()
                        .Select(v =>
                        {
                            v.EnsureSuccessAndValidStatusCode();

                            // Either a null Alert or a null Message yields an empty string.
                            return v.Alert?.Message ?? "";
                        });
            else
                throw new NoInternetException();
        }

        public IObservable<Content> SendAsset(MediaFile media, string imageName)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
                return Observable.Return(new StreamPart(media.GetStream(), imageName, null))
                                 .SelectMany(x => this._ApiService.Speculative.SendAsset(x))
                                 .Select(response =>
                                 {
                                     // The media is disposed once a response arrives and before
                                     // the status check, so it is released on success and on a bad
                                     // status; if the request itself errors, this line is skipped.
                                     media?.Dispose();
                                     response.EnsureSuccessAndValidStatusCode();

                                     return response.Data;
                                 });
            else
                throw new NoInternetException();
        }

        public IObservable<string> CheckReferralCode(string referralCode)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
                return _ApiService
                       .UserInitiated
                       .CheckReferralCode(new ReferralCode(referralCode))
                       .Select(v =>
                       {
                           v.EnsureSuccessAndValidStatusCode();

                           return v.Alert?.Message ?? string.Empty;
                       });
            else
                throw new NoInternetException();
        }
    }
}
