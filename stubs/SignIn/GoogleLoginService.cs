// Stand-in for the Google sign-in SDK behind IGoogleLoginService: the sign-in screen answers through GoogleCallbackManager with the account the host gives, or cancels.
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Lorvobex.AuthenticationService.Commons;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.ServiceBaseModule;

namespace SignIn
{
    public class GoogleLoginService : IGoogleLoginService
    {
        public GoogleLoginService(GoogleCallbackManager callbacks = null)
        {
            Callbacks = callbacks ?? new GoogleCallbackManager();
        }

        /// <summary>
        /// Where the sign-in screen reports its answer.
        /// </summary>
        public GoogleCallbackManager Callbacks { get; }

        /// <summary>
        /// The account the user signs in with; null answers as a user who cancels.
        /// </summary>
        public Account Account { get; set; }

        /// <summary>
        /// Waits for the callback manager's answer: the account, OperationCanceledException on a
        /// cancel, or an exception with the error message.
        /// </summary>
        public IObservable<Account> Login()
        {
            return Observable.Create<Account>(observer =>
            {
                EventHandler<Account> success = (s, account) => { observer.OnNext(account); observer.OnCompleted(); };
                EventHandler canceled = (s, e) => observer.OnError(new OperationCanceledException("Google sign-in was cancelled."));
                EventHandler<string> failed = (s, message) => observer.OnError(new Exception(message));

                Callbacks.LoginSuccess += success;
                Callbacks.LoginCanceled += canceled;
                Callbacks.LoginError += failed;
                var subscription = Disposable.Create(() =>
                {
                    Callbacks.LoginSuccess -= success;
                    Callbacks.LoginCanceled -= canceled;
                    Callbacks.LoginError -= failed;
                });

                // The sign-in screen: the given account signs in, none cancels.
                if (Account != null)
                    Callbacks.OnSuccess(SignedInAccount.Copy(Account));
                else
                    Callbacks.OnCancel();

                return subscription;
            });
        }
    }
}
