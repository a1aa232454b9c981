/*
 * Registers a push token, which travels as the push_token query value separate from the fixed
 * token header, and gets a User back.
 */
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Articles;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.PushNotifications
{
    public interface IPushNotificationApi
    {
        [Post("/register-pushtoken")]
        [Headers("token: 123")]
        IObservable<BaseResponse<User>> RegisterPushToken([AliasAs("push_token")]string token);
    }
}
