/*
 * Contract for a sign-in that takes requested permissions and an optional cancellation token and
 * produces an account.
 */
using System;
using System.Threading;
using Lorvobex.ServiceBaseModule;

namespace Lorvobex.AuthenticationService.Services
{
    public interface IFacebookLoginService
    {
        IObservable<Account> Login(string[] permissions, CancellationToken cancellationToken = default);
    }
}
