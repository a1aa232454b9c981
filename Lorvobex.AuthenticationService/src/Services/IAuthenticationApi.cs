/*
 * Declares the Refit HTTP contract for the authentication endpoints. Each method's attribute gives
 * its verb and relative path, and every call returns an observable BaseResponse.
 */
using System;
using Refit;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common.Models;

namespace Lorvobex.AuthenticationService.Services
{
    
    public interface IAuthenticationApi
    {
        [Get("/auth")]
        IObservable<BaseResponse<object>> TestConnection();
        
        [Post("/login")]
        IObservable<BaseResponse<User>> Login(string email, string password);
        
        [Post("/forgot-password")]
        IObservable<BaseResponse<object>> ForgotPassword(string email);
        
        /// <summary>
        /// Refit sends parameters that are not in the path as query values. AliasAs sets the wire
        /// names, so for example fullName goes out as full_name and dateOfBirth as dob.
        /// </summary>
        [Post("/register")]
        IObservable<BaseResponse<object>> Register([AliasAs("full_name")] string fullName, string email,
            string phone, string password, [AliasAs("password_confirmation")] string passwordConfirmation, 
            string gender, string address, [AliasAs("dob")] string dateOfBirth,
            [AliasAs("subscribe_newsletter")] string isSubscribeNewsletter, [AliasAs("referral_code")] string referralCode);
        
        [Post("/resend-verification")]
        IObservable<BaseResponse<object>> ResendForgotPasswordVerification(string email);
    }
}
