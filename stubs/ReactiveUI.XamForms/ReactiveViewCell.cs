// Stand-in for ReactiveUI.XamForms' ReactiveViewCell<TViewModel>: a ViewCell that is the IViewFor of its view model.
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// A cell whose ViewModel mirrors its BindingContext, so both XAML bindings and ReactiveUI
    /// bindings see the same view model. A BindingContext of another type sets ViewModel to null.
    /// </summary>
    public class ReactiveViewCell<TViewModel> : ViewCell, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty =
            ViewModelBindableProperty.Create<TViewModel>(typeof(ReactiveViewCell<TViewModel>));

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
            ViewModel = BindingContext as TViewModel;
        }
    }
}
