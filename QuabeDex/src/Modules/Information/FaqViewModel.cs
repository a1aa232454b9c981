/*
 * Loads FAQ entries through the FAQ service with the GetFaq command. Each successful run replaces
 * Faqs with a new collection, which the view watches. A failure is logged and passed to the shared
 * LoadingDataFailed interaction, whose handler the view registers.
 */
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Services.Faqs;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;
using QuabeDex.Data.Models.Faqs;
using System.Collections.ObjectModel;
using Splat;

namespace QuabeDex.Modules.Information
{
    public class FaqViewModel : BaseViewModel
    {
        private readonly IFaqService _FaqService;
        [Reactive] public ObservableCollection<Faq> Faqs { get; set; }

        public ReactiveCommand<Unit, IEnumerable<Faq>> GetFaq { get; }

        public FaqViewModel(IFaqService faqService = null
            , IViewStackService viewStackService = null
            , IFirebaseAnalyticService firebaseAnalyticService = null
            ) : base(viewStackService, firebaseAnalyticService, "FAQ")
        {
            // Without an injected service, the service locator supplies one, so construction with
            // no arguments works.
            _FaqService = faqService ?? Locator.Current.GetService<IFaqService>();

            GetFaq = ReactiveCommand.CreateFromObservable(
                () => _FaqService.GetFaq());

            // Observing ThrownExceptions stops ReactiveUI from rethrowing a failed load through
            // its default exception handler.
            GetFaq.ThrownExceptions
                .SelectMany(v =>
                {
                    this.Log().Error("Error get faq", v);
                    return Lorvobex.ViewBaseModule.Interactions.LoadingDataFailed.Handle(v);
                })
                .Subscribe();

            GetFaq.Subscribe(v =>
            {
                this.Faqs = new ObservableCollection<Faq>(v);
            });
        }
    }
}
