/*
 * Obtains a push token as a string and registers a token, getting a User back.
 */
using System;

namespace QuabeDex.Services.PushNotifications
{
    public interface IPushNotificationService
    {
        IObservable<Lorvobex.AuthenticationService.Models.User> RegisterToken(string token);

        IObservable<string> GetToken();
    }
}
