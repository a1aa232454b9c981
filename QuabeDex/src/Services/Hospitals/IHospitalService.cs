/*
 * Fetches the details of one Hospital by its id, with no cache option.
 */
using QuabeDex.Data.Models.Hospitals;
using System;

namespace QuabeDex.Services.Hospitals
{
    public interface IHospitalService
    {
        IObservable<Hospital> GetDetailHospital(long hospitalId);
    }
}
