/*
 * Declares authenticated GET routes for hospital lists, nearby hospitals, hospitals available for
 * a doctor, and a single hospital's details.
 */
using Refit;
using System;
using System.Collections.Generic;
using QuabeDex.Data.Models.Hospitals;
using Lorvobex.Common.Models;

namespace QuabeDex.Services.Hospitals
{
    [Headers("Authorization: Bearer")]
    public interface IHospitalsAPI
    {
        [Get("/hospitals")]
        IObservable<BaseResponse<BasePaginationResponse<Hospital>>> GetHospitals(int? perPage,
            int? page, bool availableOnly);

        [Get("/hospitals/nearby")]
        IObservable<BaseResponse<IEnumerable<Hospital>>> GetNearbyHospitals(double latitude, double longitude);

        [Get("/hospitals/available")]
        IObservable<BaseResponse<IEnumerable<Hospital>>> GetHospitalsByDoctor(long? doctorId);

        /// <summary>
        /// The hospitalId argument fills the path placeholder. Parameters of the other routes,
        /// which have no placeholder, go into the query string.
        /// </summary>
        [Get("/hospitals/{hospitalId}")]
        IObservable<BaseResponse<Hospital>> GetDetailHospital(long hospitalId);
    }
}
