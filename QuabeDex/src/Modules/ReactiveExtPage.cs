/*
 * Base page that ties a typed view model to the Xamarin.Forms BindingContext, so ReactiveUI's
 * IViewFor bindings and XAML bindings see the same object. Setting either one updates the other.
 */
using Lorvobex.Controls;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms;

namespace QuabeDex.Modules
{
    public abstract class ReactiveExtPage<TViewModel> : ExtPage, IViewFor<TViewModel>
             where TViewModel : BaseViewModel
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(
                nameof(ViewModel),
                typeof(TViewModel),
                typeof(ReactiveExtTabbedPage<TViewModel>),
                null,
                BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnViewModelChanged);

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type throws InvalidCastException here, whereas
            // OnBindingContextChanged yields null instead.
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any BindingContext that is not a TViewModel sets ViewModel to null.
            ViewModel = BindingContext as TViewModel;
        }

        private static void OnViewModelChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // Setting ViewModel also sets BindingContext; the OnBindingContextChanged call this
            // triggers writes back the same value, so the two stay in step.
            bindableObject.BindingContext = newValue;
        }
    }
}
