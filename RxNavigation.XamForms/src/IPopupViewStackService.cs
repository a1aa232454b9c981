/*
 * Contract for popup navigation: push a view model's page under an optional contract, pop the top
 * popup, or pop them all, each as an observable.
 */
using System;
using System.Reactive;

namespace RxNavigation.XamForms.PopupNavigation
{
    public interface IPopupViewStackService
    {
        IObservable<Unit> PushPopup(IPopupPageViewModel page,
                                    string contract = default,
                                    bool animate = true);

        IObservable<Unit> PopPopup(bool animate = true);

        IObservable<Unit> PopAllPopup(bool animate = true);
    }
}
