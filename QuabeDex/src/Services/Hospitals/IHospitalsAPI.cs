/*
 * Refit declarations for the hospital endpoints, each of which wraps its result in BaseResponse.
 */
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using Lorvobex.Common.Models;
using System;
using System.Collections.Generic;
using Refit;

namespace QuabeDex.Services.Hospitals
{
    public interface IHospitalsAPI
    {
        [Get("/hospital")]
        IObservable<BaseResponse<BasePaginationResponse<Hospital>>> GetHospitals([AliasAs("per_page")] int? perPage, int? page, [AliasAs("available_only")]bool availableOnly = false);

        /// <summary>
        /// Shares the /hospital route with GetHospitals but sends lat and long, and expects a plain
        /// list instead of a paginated envelope.
        /// </summary>
        [Get("/hospital")]
        IObservable<BaseResponse<IEnumerable<Hospital>>> GetNearbyHospitals([AliasAs("lat")]double latitude, [AliasAs("long")]double longitude);

        [Get("/grab-hospital-by-doctor")]
        IObservable<BaseResponse<IEnumerable<Hospital>>> GetHospitalsByDoctor([AliasAs("doctor_id")] long? doctorId);

        /// <summary>
        /// AliasAs maps hospitalId onto the {hospital_id} placeholder in the path.
        /// </summary>
        [Get("/hospital/detail/{hospital_id}")]
        IObservable<BaseResponse<Hospital>> GetDetailHospital([AliasAs("hospital_id")] long hospitalId);
    }
}
