using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    public interface IExtViewCell
    {
        /// <summary>
        /// True asks the list not to draw its selection highlight behind the cell.
        /// </summary>
        bool IsTransparent { get; }
    }

    /// <summary>
    /// The app's list cell; the platform renderer reads IsTransparent.
    /// </summary>
    public class ExtViewCell : ViewCell, IExtViewCell
    {
        /// <summary>
        /// On by default: the app's cells draw their own card, so the list's highlight stays off.
        /// </summary>
        public bool IsTransparent { get; set; } = true;
    }

    /// <summary>
    /// ExtViewCell that is the view of its item: ViewModel and BindingContext mirror each other, and a
    /// BindingContext of another type sets ViewModel to null.
    /// </summary>
    public class ExtViewCell<TViewModel> : ExtViewCell, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(
                nameof(ViewModel),
                typeof(TViewModel),
                typeof(ExtViewCell<TViewModel>),
                null,
                BindingMode.OneWay,
                propertyChanged: (b, o, n) => b.BindingContext = n);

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
