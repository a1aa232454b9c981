// Stand-in for ReactiveUI.XamForms' ReactiveMasterDetailPage<TViewModel>: a MasterDetailPage that is the IViewFor of its view model.
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// A master-detail page whose ViewModel mirrors its BindingContext, so both XAML bindings and ReactiveUI
    /// bindings see the same view model. A BindingContext of another type sets ViewModel to null.
    /// </summary>
    public class ReactiveMasterDetailPage<TViewModel> : MasterDetailPage, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty =
            ViewModelBindableProperty.Create<TViewModel>(typeof(ReactiveMasterDetailPage<TViewModel>));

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
