/*
 * Contract for patients: GetPatients yields only Unit, leaving the list to the Patients cache
 * keyed by long, while updates and deletions take patient ids as strings.
 */
using DynamicData;
using QuabeDex.Data.Models.Accounts;
using System;
using System.Collections.Generic;
using System.Reactive;
using Plugin.Media.Abstractions;

namespace QuabeDex.Services.Profiles
{
    public interface IPatientService
    {
        IObservableCache<Patient, long> Patients { get; }

        IObservable<Unit> GetPatients();

        IObservable<string> DeletePatient(string patientId);

        IObservable<Unit> UpdatePatient(string patientId, string firstName, string lastName, string email, string mobile, DateTimeOffset? dateOfBirth, string address, string gender, string profilePicture = null, string ktpPicture = null);

        /// <summary>
        /// The matching IProfileAPI call takes a single patient_id string, so these ids have to be
        /// combined into one value before they are sent.
        /// </summary>
        IObservable<string> DeleteMultiplePatient(IEnumerable<string> patientIds);

        /// <summary>
        /// dateOfBirth is a DateTimeOffset here, but IProfileAPI expects a dob string.
        /// </summary>
        IObservable<Patient> CheckMRCode(string mrCode, DateTimeOffset dateOfBirth);

        IObservable<Patient> AddPatientByMRCode(string mrCode, DateTimeOffset dateOfBirth);

        IObservable<Patient> AddPatient(string firstName, string lastName, string email, string mobile, DateTimeOffset? dateOfBirth, string address, string gender);
    }
}
