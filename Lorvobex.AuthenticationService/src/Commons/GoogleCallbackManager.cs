/*
 * Turns sign-in callbacks into .NET events, so subscribers are decoupled from whatever calls the
 * On methods. Each On method raises its matching event and does nothing when no handler is
 * subscribed.
 */
using System;
using Lorvobex.ServiceBaseModule;

namespace Lorvobex.AuthenticationService.Commons
{
    public class GoogleCallbackManager
    {
        public event EventHandler<Account> LoginSuccess;
        public event EventHandler LoginCanceled;
        public event EventHandler<string> LoginError;

        public void OnSuccess(Account result)
        {
            LoginSuccess?.Invoke(this, result);
        }

        public void OnError(string error)
        {
            LoginError?.Invoke(this, error);
        }

        public void OnCancel()
        {
            // The cancel event has no payload, so null is passed in place of event arguments.
            LoginCanceled?.Invoke(this, null);
        }       
    }
}
