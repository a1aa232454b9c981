/*
 * Tabbed-page counterpart of ReactiveExtPage: the ViewModel property and BindingContext are kept
 * in step, and TViewModel only needs to be a reference type.
 */
using Lorvobex.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms;

namespace QuabeDex.Modules
{
    public abstract class ReactiveExtTabbedPage<TViewModel> : ExtTabbedPage, IViewFor<TViewModel>
             where TViewModel : class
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
            // Direct cast, so an object of another type throws InvalidCastException.
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A BindingContext that is not a TViewModel leaves ViewModel null.
            ViewModel = BindingContext as TViewModel;
        }

        private static void OnViewModelChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // Mirrors the ViewModel into BindingContext so that XAML bindings on the tabbed page
            // use the same view model.
            bindableObject.BindingContext = newValue;
        }
    }
}
