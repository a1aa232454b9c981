/*
 * Drives popup navigation on the Rg.Plugins.Popup navigation stack and wraps each call as an
 * IObservable<Unit>. To push, it resolves a page for the view model through the ReactiveUI view
 * locator on the background scheduler. It then binds the view model to that page and pushes it on
 * the main-thread scheduler. Popping one popup or all of them runs on the main-thread scheduler,
 * and the Unit each emits marks that the call was issued. The schedulers and the locator fall back
 * to the RxApp and ViewLocator defaults when not passed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace RxNavigation.XamForms.PopupNavigation
{
    public class PopupViewStackService : IPopupViewStackService
    {
        readonly IViewLocator _ViewLocator;

        readonly IScheduler _MainThreadScheduler;

        readonly IScheduler _BackgroundScheduler;

        public PopupViewStackService(IScheduler mainThreadScheduler = null,
                                     IScheduler backgroundScheduler = null,
                                     IViewLocator viewLocator = null)
        {
            this._MainThreadScheduler = mainThreadScheduler ?? RxApp.MainThreadScheduler;
            this._BackgroundScheduler = backgroundScheduler ?? RxApp.TaskpoolScheduler;


            this._ViewLocator = viewLocator ?? ViewLocator.Current;
        }

        public IObservable<Unit> PopAllPopup(bool animate = true)
        {
            return Observable.Start(() =>
                                    {
                                        // Checked so that an empty stack returns null instead of
                                        // calling PopAllAsync; Select still maps either result to
                                        // Unit.
                                        if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                                        {
                                            return Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(animate);
                                        }

                                        return null;
                                    }, _MainThreadScheduler)
                             .Select(_ => Unit.Default)
                             .ObserveOn(_MainThreadScheduler);
        }

        public IObservable<Unit> PopPopup(bool animate = true)
        {
            return Observable.Start(() =>
                                    {
                                        return Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(animate);
                                    }, _MainThreadScheduler)
                             .Select(_ => Unit.Default)
                             .ObserveOn(_MainThreadScheduler);
        }

        public IObservable<Unit> PushPopup(IPopupPageViewModel page,
                                           string contract = default,
                                           bool animate = true)
        {
            // Locating the page can throw; the exception is raised inside Observable.Start and
            // reaches subscribers as OnError, so nothing is pushed.
            return Observable.Start(() => LocatePageFor(page, contract),
                                    _BackgroundScheduler)
                             .ObserveOn(_MainThreadScheduler)
                             .SelectMany(popupPage =>
                             {
                                 // Unit is emitted right after PushAsync is called, before its
                                 // task completes.
                                 Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, animate);
                                 return Observable.Return(Unit.Default);
                             });
        }

        PopupPage LocatePageFor(IPopupPageViewModel viewModel,
                                string contract)
        {
            // A null result and a view that is not a PopupPage are both rejected with
            // InvalidOperationException before the view model is set.
            var viewInstance = _ViewLocator.ResolveView(viewModel, contract);

            if(viewInstance is null)
            {
                throw new InvalidOperationException($"No view could be located for type '{viewModel.GetType().FullName}', contract '{contract}'. Be sure Splat has an appropriate registration.");
            }

            if(!(viewInstance is PopupPage popupPage))
            {
                throw new InvalidOperationException($"Resolved view '{viewInstance.GetType().FullName}' for type '{viewModel.GetType().FullName}', contract '{contract}' is not a Page.");
            }

            // Binds the view model to the page before the page is returned and pushed.
            viewInstance.ViewModel = viewModel;

            return popupPage;
        }
    }
}
