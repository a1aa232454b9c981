/*
 * Loads the page data through IInformationService.GetAboutUs by way of a ReactiveCommand. It keeps
 * the latest result in the reactive WhyBelbelor property, which the view renders. Errors from the
 * command are logged and passed to the LoadingDataFailed interaction, which the view handles with
 * a popup.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Data.Models.Informations;
using QuabeDex.Services.Informations;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Information
{
    public class WhyBelbelorViewModel : BaseViewModel
    {
        private readonly IInformationService _InformationService;

        [Reactive]
        public WhyBelbelor WhyBelbelor { get; set; }

        public ReactiveCommand<Unit, WhyBelbelor> GetWhyBelbelor { get; }

        public WhyBelbelorViewModel(IInformationService informationService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService,
                  firebaseAnalyticService,
                  "Who We Are")
        {
            // A null argument falls back to the service registered in the Splat locator.
            _InformationService = informationService ?? Locator.Current.GetService<IInformationService>();

            // Each execution subscribes to a new GetAboutUs observable, so reruns fetch again.
            GetWhyBelbelor = ReactiveCommand.CreateFromObservable(() =>
                    _InformationService.GetAboutUs());

            // Subscribing to ThrownExceptions keeps command errors from reaching ReactiveUI's
            // default exception handler. SelectMany waits on each interaction's handling.
            GetWhyBelbelor.ThrownExceptions
                .SelectMany(v =>
                {
                    this.Log().Error(v);
                    return Interactions.LoadingDataFailed.Handle(v);
                })
                .Subscribe();

            // Each successful result replaces WhyBelbelor, which the view watches to rebuild its HTML.
            GetWhyBelbelor.Subscribe(v => WhyBelbelor = v);
        }
    }
}
