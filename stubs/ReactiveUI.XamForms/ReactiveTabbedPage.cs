// Stand-in for ReactiveUI.XamForms' ReactiveTabbedPage<TViewModel>: a TabbedPage that is the IViewFor of its view model.
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// A tabbed page whose ViewModel mirrors its BindingContext, so both XAML bindings and ReactiveUI
    /// bindings see the same view model. A BindingContext of another type sets ViewModel to null.
    /// </summary>
    public class ReactiveTabbedPage<TViewModel> : TabbedPage, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty =
            ViewModelBindableProperty.Create<TViewModel>(typeof(ReactiveTabbedPage<TViewModel>));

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
