/*
 * Wraps a profile API for patient records. Each API call first checks network access, calls the
 * user-initiated API, and maps the response after a status check. Only GetPatients touches local
 * state: it reads the secure Akavache store under one key, fetches fresh data through
 * FetchPatients, and pushes each result into a DynamicData cache that Patients exposes read-only.
 * The other calls return results to the caller and leave that cache unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using DynamicData;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using Splat;
using ReactiveUI;
using Lorvobex.Common;
using Xamarin.Essentials;
using QuabeDex.Commons;
using Akavache;

namespace QuabeDex.Services.Profiles
{



	public class PatientService : ReactiveObject, IPatientService, IDisposable
	{

		/// <summary>
		/// Entries are keyed by Patient.Id through the selector given at construction.
		/// </summary>
		readonly SourceCache<Patient, long> _InternalSourceCache;
		readonly IApiService<IProfileAPI> _ApiService;

		public PatientService(IApiService<IProfileAPI> apiService = null)
		{
			// Falls back to the Splat locator when no service is passed in, so a caller can supply
			// its own.
			_ApiService = apiService
				?? Locator.Current.GetService<IApiService<IProfileAPI>>();

			_InternalSourceCache = new SourceCache<Patient, long>((patient) => patient.Id);

		}

		IObservable<IEnumerable<Patient>> FetchPatients()
		{

			// In FetchPatients this check runs only when GetAndFetchLatest invokes the fetch, so a
			// missing connection surfaces there rather than when GetPatients is called.
			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService
				.UserInitiated
				.GetPatients()
				.Select((response) => {
					response.EnsureSuccessAndValidStatusCode();

					return response.Data;
				});

		}

		public IObservableCache<Patient, long> Patients => _InternalSourceCache;

		public IObservable<Unit> GetPatients()
		{
			// GetAndFetchLatest can emit twice, the stored value first and then the fetched one,
			// so the cache update below may run twice per subscription.
			return BlobCache.Secure
				.GetAndFetchLatest("mypatients",
				                   () => FetchPatients())
				.Select((x) => {
					// Every emission, whether stored or fetched, is merged into the source cache,
					// and subscribers to Patients see the change.
					_InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x);
					return Unit.Default;
				})
				;

		}

		public IObservable<Unit> UpdatePatient(
			string patientId,
			string firstName,
			string lastName,
			string email,
			string mobile,
			DateTimeOffset? dateOfBirth,
			string address,
			string gender,
		    string profilePicture = null,
            string ktpPicture = null)
		{

			// This check runs when the method is called, not on subscription, so
			// NoInternetException is thrown straight to the caller instead of arriving through
			// OnError.
			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService
				.UserInitiated.UpdatePatient(
					patientId,
					firstName,
					lastName,
					email,
					mobile,
					dateOfBirth.ToServerDate(),
					address,
					gender,
                    profilePicture,
                    ktpPicture
				)
				.Select((x) => {

					x.EnsureSuccessAndValidStatusCode();

					return Unit.Default;
				});

		}

		public IObservable<String> DeletePatient(string patientId)
		{

			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService
				.UserInitiated.DeletePatient(patientId)
				.Select((x) =>
				{

					x.EnsureSuccessAndValidStatusCode();

					// The observable yields the server's alert message text instead of Unit.
					return x.Alert.Message;
				});

		}

		public IObservable<String> DeleteMultiplePatient(IEnumerable<string> patientIds)
		{

			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			// Ids are sent as one pipe-separated string. For example, "3" and "7" become "3|7".
			string ids = string.Join("|", patientIds);

			return _ApiService
				.UserInitiated.DeleteMultiplePatient(ids)
				.Select((x) =>
				{

					x.EnsureSuccessAndValidStatusCode();

					return x.Alert.Message;
				});
		}

		public IObservable<Patient> CheckMRCode(string mrCode, DateTimeOffset dateOfBirth)
		{           

			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService.UserInitiated
			          .CheckMRCode(mrCode, dateOfBirth.ToServerDate())
			          .Select((x) =>
			          {
                          // The check's return value is what the observable emits as the Patient.
                          return x.EnsureSuccessAndValidStatusCode();
			          });

		}

		public IObservable<Patient> AddPatientByMRCode(string mrCode, DateTimeOffset dateOfBirth)
		{

			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService.UserInitiated
					  .AddPatientByMRCode(mrCode, dateOfBirth.ToServerDate())
					  .Select((x) =>
					  {
                          return x.EnsureSuccessAndValidStatusCode();
					  });

		}

		public IObservable<Patient> AddPatient(
			string firstName,
			string lastName,
			string email,
			string mobile,
			DateTimeOffset? dateOfBirth,
			string address,
			string gender)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				throw new NoInternetException();
			}

			return _ApiService.UserInitiated
			          .AddPatient(firstName, lastName, email, mobile, dateOfBirth.ToServerDate(), address, gender)
			          .Select((x) => {                          return x.EnsureSuccessAndValidStatusCode();
			          });
		}

		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the managed cache is released. The disposing=false path does nothing.
		/// </summary>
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
