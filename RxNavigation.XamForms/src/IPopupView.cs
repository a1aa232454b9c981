/*
 * Contract for a view that pushes and pops popup pages as observables.
 */
using System;
using System.Reactive;

namespace RxNavigation.XamForms.PopupNavigation
{
    public interface IPopupView
    {
        IObservable<Unit> PushPopup(IPopupPageViewModel pageViewModel);

        IObservable<Unit> PopPopup();
    }
}
