/*
 * Generic ReactiveUI content page base whose view model must derive from BaseViewModel; it
 * registers an activation block and exposes an overridable flag that defaults to true.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;

namespace Lorvobex.ViewBaseModule
{
    public class BaseContentView<TViewModel> : ReactiveContentPage<TViewModel> where TViewModel : BaseViewModel
    {
        public BaseContentView()
        {
            this.WhenActivated((Action<IDisposable> disposable) =>
            {});
        }

        protected virtual bool IsBaseViewHandlingInteractions => true;
    }
}
