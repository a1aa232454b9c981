/*
 * Shared view-model base that resolves navigation and analytics services, exposes back-navigation
 * commands, and reports a page view when activated. The constructor uses injected services or
 * falls back to the Splat locator. It then builds four commands that each pop from the view stack,
 * and logs errors from three of them. On each activation, the page title is sent with this view
 * model, but only when a non-blank title was given and an analytics service exists.
 */
using Splat;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using ReactiveUI;
using System.Reactive;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;

namespace Lorvobex.ViewBaseModule
{
    public abstract class BaseViewModel : ReactiveObject, ISupportsActivation, IPageViewModel, IEnableLogger
    {
        public string UrlPathSegment { get; protected set; }
        public string VmName { get; }
        public ReactiveCommand<Unit, Unit> GoBack { get; }
        public ReactiveCommand<Unit, Unit> GoBackToRoot { get; }
        public ReactiveCommand<Unit, Unit> GoBackModal { get; }
        public ReactiveCommand<Unit, Unit> DestroyAllModal { get; }
        public ViewModelActivator Activator
        {
            get { return ViewModelActivator; }
        }
        /// <summary>
        /// The Activator property returns this same instance, so the WhenActivated call in the
        /// constructor and any external activation share one activator.
        /// </summary>
        protected readonly ViewModelActivator ViewModelActivator = new ViewModelActivator();
        protected IViewStackService ViewStackService { get; }
        protected IFirebaseAnalyticService FirebaseAnalyticService { get; }

        protected BaseViewModel(IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null, string title = null)
        {
            // Logs the concrete subclass type at Info level each time a view model is constructed.
            this.Log().Write("", GetType(), LogLevel.Info);
            VmName = GetType().Name;
            // A null argument falls back to the Splat locator, which yields null when nothing is
            // registered; the activation check below allows for that only in the analytics case.
            ViewStackService = viewStackService ?? Locator.Current.GetService<IViewStackService>();
            FirebaseAnalyticService =
                firebaseAnalyticService ?? Locator.Current.GetService<IFirebaseAnalyticService>();

            // Each lambda reads ViewStackService only when its command executes, not when the
            // command is created.
            GoBack = ReactiveCommand.CreateFromObservable(() => ViewStackService.PopPages(1, true));
            GoBackModal = ReactiveCommand.CreateFromObservable(() => ViewStackService.PopModal(true));
            GoBackToRoot = ReactiveCommand.CreateFromObservable(() => ViewStackService.PopToRoot(true));
            DestroyAllModal = ReactiveCommand.CreateFromObservable(() => ViewStackService.PopAllModal());

            //Thrown exceptions handler
            GoBack.ThrownExceptions.Subscribe(x => this.Log().Write(x, "GoBack", LogLevel.Error));
            GoBackModal.ThrownExceptions.Subscribe(x => this.Log().Write(x, "GoBackModal", LogLevel.Error));
            GoBackToRoot.ThrownExceptions.Subscribe(x => this.Log().Write(x, "GoBackToRoot", LogLevel.Error));
            // Subscribing with no handler still observes this command's errors, so they are not
            // passed on to ReactiveUI's default exception handler; they are also not logged.
            DestroyAllModal.ThrownExceptions.Subscribe();

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                if (!String.IsNullOrWhiteSpace(title) && FirebaseAnalyticService != null)
                {
                    FirebaseAnalyticService.SendPage(title, this);
                }
            });
        }
    }
}
