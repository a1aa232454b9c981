/*
 * Contract for a sign-in that produces an account observable.
 */
using System;
using Lorvobex.ServiceBaseModule;

namespace Lorvobex.AuthenticationService.Services
{
    public interface IGoogleLoginService
    {
        IObservable<Account> Login();
    }
}
