/*
 * Contract for the authentication facade. Email login yields the user, while registration and
 * forgot-password yield the server's alert message. Facebook and Google sign-in yield an account,
 * and resending verification yields the raw response.
 */
using System;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;

namespace Lorvobex.AuthenticationService.Services
{
    public interface IAuthenticationService
    {
        IObservable<object> TestConnection();

        IObservable<User> Login(string email, string password);

        /// <summary>
        /// dateOfBirth may be null, in which case the implementation passes null for the date.
        /// </summary>
        IObservable<string> Register(string email, string phoneNumber, string fullName, string password, string gender,
            string address, DateTime? dateOfBirth, bool isSubscribeNewsLetter, string referralCode);
        
        IObservable<string> ForgotPassword(string email);

        IObservable<BaseResponse<object>> ResendForgotPasswordVerification(string email);
        
        IObservable<Account> FacebookLogin();
        
        IObservable<Account> GoogleLogin();
    }
}
