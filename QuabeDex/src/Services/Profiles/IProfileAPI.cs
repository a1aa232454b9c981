/*
 * Refit declarations for profile, patient, password, logout, asset and referral calls. Most of
 * them send the fixed token header, and parameters outside the route go out as query values,
 * renamed by AliasAs.
 */
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common.Models;
using Refit;
using System;
using System.Collections.Generic;

namespace QuabeDex.Services.Profiles
{
    public interface IProfileAPI
    {
        [Get("/profile")]
        [Headers("token: 123")]
        IObservable<BaseResponse<User>> GetMyProfile();

        [Get("/patient-list")]
        [Headers("token: 123")]
        IObservable<BaseResponse<IEnumerable<Patient>>> GetPatients();

        [Get("/patient/{id}")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> GetPatient([AliasAs("id")] string patientId);

        /// <summary>
        /// AliasAs maps patientId onto {id} and the rest become query values; ktp keeps its own
        /// name, and the date goes out as a preformatted dob string.
        /// </summary>
        [Post("/update-patient/{id}")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> UpdatePatient([AliasAs("id")] string patientId, [AliasAs("first_name")] string firstName, [AliasAs("last_name")] string lastName, string email, string mobile, [AliasAs("dob")] string dateOfBirth, [AliasAs("address")] string address, string gender, [AliasAs("profile_picture")] string profilePicture, string ktp);

        [Post("/change-password")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> ChangePassword([AliasAs("old_password")] string oldPassword, string password, [AliasAs("password_confirmation")] string passwordConfirmation);

        [Post("/delete-patient/{id}")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> DeletePatient([AliasAs("id")] string patientId);

        /// <summary>
        /// Takes only a single patient_id string.
        /// </summary>
        [Post("/delete-multiple-patient")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> DeleteMultiplePatient([AliasAs("patient_id")] string patientId);

        /// <summary>
        /// Sends the same medical_record and dob fields as AddPatientByMRCode but posts to a
        /// different route.
        /// </summary>
        [Post("/check-mrcode")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> CheckMRCode([AliasAs("medical_record")]string mrCode, [AliasAs("dob")] string dateOfBirth);

        /// <summary>
        /// AddPatientByMRCode and AddPatient share /add-patient and differ only in the fields they
        /// send: medical record and dob, or full personal details.
        /// </summary>
        [Post("/add-patient")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> AddPatientByMRCode([AliasAs("medical_record")]string mrCode, [AliasAs("dob")] string dateOfBirth);

        [Post("/add-patient")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Patient>> AddPatient([AliasAs("first_name")] string firstName, [AliasAs("last_name")] string lastName, string email, string mobile, [AliasAs("dob")] string dateOfBirth, [AliasAs("address")] string address, string gender);

        [Post("/logout")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> Logout();

        /// <summary>
        /// Multipart upload with no token header, where the StreamPart goes out as the image[] form
        /// field.
        /// </summary>
        [Multipart]
        [Post("/send-asset")]
        IObservable<BaseResponse<Content>> SendAsset([AliasAs("image[]")] StreamPart image);

        /// <summary>
        /// Posts a PatientCode body instead of query values.
        /// </summary>
        [Post("/get-profile-loyalty")]
        [Headers("token: 123")]
        IObservable<BaseResponse<PatientLoyalty>> GetPatientLoyalty([Body]PatientCode patientCode);

        /// <summary>
        /// Sends a serialised body and, unlike most calls here, no token header.
        /// </summary>
        [Post("/referral-check")]
        IObservable<BaseResponse<object>> CheckReferralCode([Body]ReferralCode referral);
    }
}
