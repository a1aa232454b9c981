using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Lorvobex.ReactivePopup
{
    /// <summary>
    /// Popup page that is the view of its view model, so the popup stack can resolve it through the
    /// view locator. ViewModel and BindingContext mirror each other.
    /// </summary>
    public class ReactivePopupPage<TViewModel> : PopupPage, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(
                nameof(ViewModel),
                typeof(TViewModel),
                typeof(ReactivePopupPage<TViewModel>),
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
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A BindingContext of another type sets ViewModel to null.
            ViewModel = BindingContext as TViewModel;
        }

        private static void OnViewModelChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // An equal value raises no change, so the round trip with BindingContext ends here.
            bindableObject.BindingContext = newValue;
        }
    }
}
