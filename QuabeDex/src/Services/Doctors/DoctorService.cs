/*
 * Fetches doctor schedules, time slots, details and a random doctor through the doctors API
 * service, passing every response through EnsureSuccessAndValidStatusCode before it reaches
 * subscribers. Schedule and time-slot lookups can go through Akavache's local-machine cache, keyed
 * by their parameters. When they do, a cached value may be emitted before the freshly fetched one.
 * Detail lookups always use the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using Lorvobex.ServiceBaseModule;
using Splat;
using Lorvobex.Common;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace QuabeDex.Services.Doctors
{
    public class DoctorService : IDoctorService
    {
        private readonly IApiService<IDoctorsAPI> _ApiService;

        public DoctorService(IApiService<IDoctorsAPI> apiService = null)
        {
            // When no service is passed in, it is resolved from Splat's locator, so that
            // registration must exist before this constructor runs without an argument.
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IDoctorsAPI>>();
        }

        public IObservable<IEnumerable<DoctorSchedule>> GetDoctorSchedule(long doctorId, long hospitalId, string visitType, bool withCache)
        {
            if (withCache)
            {
                // The key embeds all three parameters, so doctor 5 at hospital 2 gets a separate
                // entry for each visit type. Subscribers can see the cached list first and then
                // the fetched one.
                return BlobCache.LocalMachine
                    .GetAndFetchLatest($"doctor_schedule?doctor_id={doctorId}&hospital_id={hospitalId}&visit_type={visitType}",
                    () => FetchDoctorSchedule(doctorId, hospitalId, visitType));
            }

            return FetchDoctorSchedule(doctorId, hospitalId, visitType);
        }

        IObservable<IEnumerable<DoctorSchedule>> FetchDoctorSchedule (long doctorId, long hospitalId, string visitType)
        {
            // Without network access this throws instead of returning an observable, so on the
            // uncached path the caller gets the exception from the call itself.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated
                .GetDoctorSchedule(doctorId, hospitalId, visitType)
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }

        public IObservable<Data.Models.Doctors.Doctor> GetRandomDoctorBySpecialityAndHospital(long hospitalId,
            DateTimeOffset schedule)
        {
            // There is no cache or connectivity check here. The schedule is sent as the name that
            // ToDateName produces from it.
            return _ApiService.UserInitiated
                .GetRandomDoctorBySpecialityAndHospital(hospitalId, QuabeDex.Extensions.ParseExtension.ToDateName(schedule))
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }

        public IObservable<Data.Models.Doctors.Doctor> GetDetailDoctor(long doctorId)
        {
            return BlobCache.LocalMachine
                .GetAndFetchLatest($"doctor/detail/{doctorId}",
                    () => _ApiService.UserInitiated.GetDetailDoctor(doctorId)
                        .Select(x => x.EnsureSuccessAndValidStatusCode()));
        }

        public IObservable<IEnumerable<string>> GetDoctorTimeSlot(long doctorId, long hospitalId, string visitType, DateTimeOffset scheduleDate, bool withCache)
        {
            if (withCache)
            {
                // The date is formatted with ToServerDate both in the key and in the request, so
                // each day is cached separately.
                return BlobCache.LocalMachine
                    .GetAndFetchLatest($"doctor_time_slot?doctor_id={doctorId}&hospital_id={hospitalId}" +
                                       $"&visit_type={visitType}&schedule_date={scheduleDate.ToServerDate()}",
                        () => FetchDoctorTimeSlot(doctorId, hospitalId, visitType, scheduleDate));
            }

            return FetchDoctorTimeSlot(doctorId, hospitalId, visitType, scheduleDate);
        }

        IObservable<IEnumerable<string>> FetchDoctorTimeSlot(long doctorId, long hospitalId, string visitType, DateTimeOffset scheduleDate)
        {
            return _ApiService.UserInitiated
                .GetDoctorTimeSlot(doctorId, hospitalId, visitType, scheduleDate.ToServerDate())
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }
    }
}
