/*
 * Contract for the profile: it fetches the user, patient and loyalty views, each of which can be
 * limited to the cache through fromCacheOnly, which defaults to false. It also saves the user and
 * profile, changes the password, logs out, uploads assets and checks referral codes.
 */
using Plugin.Media.Abstractions;
using Lorvobex.AuthenticationService.Models;
using System;
using Lorvobex.Common.Models;
using System.Reactive;
using DynamicData;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models;

namespace QuabeDex.Services.Profiles
{
    public interface IProfileService
    {
        IObservable<User> GetMyProfile(bool fromCacheOnly = false);

        IObservable<Unit> SaveUser(User user);

        IObservable<Patient> GetMyFullProfileFromPatient(bool fromCacheOnly = false);

        IObservable<PatientLoyalty> GetMyFullProfileFromPatientLoyalty(bool fromCacheOnly = false);

        IObservable<string> SaveMyProfile(string firstName, string lastName, string email, string mobile, DateTimeOffset? dateOfBirth, string address, string gender, string profilePicture = null, string ktpPicture = null);

        IObservable<string> ChangePassword(string oldPassword, string newPassword);

        IObservable<string> Logout(bool bypassError);

        /// <summary>
        /// Takes a MediaFile and a name, whereas IProfileAPI.SendAsset needs a StreamPart, so the
        /// file has to be wrapped before upload.
        /// </summary>
        IObservable<Content> SendAsset(MediaFile media, string imageName);

        IObservable<string> CheckReferralCode(string referralCode);
    }
}
