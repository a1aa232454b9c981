// Stand-in for the Facebook sign-in SDK behind IFacebookLoginService: the user signs in with the account the host gives, or cancels.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.ServiceBaseModule;

namespace SignIn
{
    public class FacebookLoginService : IFacebookLoginService
    {
        /// <summary>
        /// The account the user signs in with; null answers as a user who cancels.
        /// </summary>
        public Account Account { get; set; }

        /// <summary>
        /// Emits a copy of Account. Only the scopes asked for are granted, so without "email" the
        /// address stays empty. A cancelled token or a missing account ends in OperationCanceledException.
        /// </summary>
        public IObservable<Account> Login(string[] permissions, CancellationToken cancellationToken = default)
        {
            return Observable.Defer(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Account == null)
                    throw new OperationCanceledException("Facebook sign-in was cancelled.");

                var account = SignedInAccount.Copy(Account);
                if (permissions == null || !permissions.Contains("email"))
                    account.Email = null;

                return Observable.Return(account);
            });
        }
    }
}
