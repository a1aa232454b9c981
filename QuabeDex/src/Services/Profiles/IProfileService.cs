/*
 * Declares the profile contract: reading the cached or fresh user, patient and loyalty records,
 * saving the user locally, updating the profile, changing password, logging out, uploading a media
 * asset and checking a referral code. Every member returns an observable, so nothing runs until
 * the caller subscribes or the implementation chooses to act eagerly.
 */
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using Plugin.Media.Abstractions;
using Lorvobex.AuthenticationService.Models;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace QuabeDex.Services.Profiles
{
    public interface IProfileService
    {
        /// <summary>
        /// With fromCacheOnly false, the result may emit a cached value and then a freshly fetched
        /// one.
        /// </summary>
        IObservable<User> GetMyProfile(bool fromCacheOnly = false);
        IObservable<Unit> SaveUser(User user);
        IObservable<Patient> GetMyFullProfileFromPatient(bool fromCacheOnly = false);
        IObservable<PatientLoyalty> GetMyFullProfileFromPatientLoyalty(bool fromCacheOnly = false);
        IObservable<string> SaveMyProfile(string firstName,
                                          string lastName,
                                          string email,
                                          string mobile,
                                          DateTimeOffset? dateOfBirth,
                                          string address,
                                          string gender,
                                          string profilePicture = null,
                                          string ktpPicture = null);
        IObservable<string> ChangePassword(string oldPassword,
                                           string newPassword);
        /// <summary>
        /// bypassError lets local sign-out state be cleared even when the server call errors.
        /// </summary>
        IObservable<string> Logout(bool bypassError);
        IObservable<Content> SendAsset(MediaFile media, string imageName);
        IObservable<string> CheckReferralCode(string referralCode);
    }
}
