/*
 * Presents a two-option gender picker whose bindable Value drives a pair of checkboxes: a tap sets
 * Value, and the property-changed callback then checks one box and clears the other.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenderControl : ContentView
    {
        public enum Gender { Male, Female }

        /// <summary>
        /// Binds two-way by default, so a tapped choice flows back to the bound source; the default
        /// is null.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value),
                typeof(Gender?),
                typeof(GenderControl),
                default(Gender?),
                BindingMode.TwoWay,
                propertyChanged: ValueChanged);

        public Gender? Value
        {
            get => (Gender?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        private static void ValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Returns early on null, so clearing Value leaves the previous checkbox state showing.
            if (!(newValue is Gender gender)) return;
            
            if (!(bindable is GenderControl view)) return;

            switch (gender)
            {
                case Gender.Male:
                    view.FemaleCheckbox.IsChecked = false;
                    view.MaleCheckbox.IsChecked = true;
                    break;
                case Gender.Female:
                    view.FemaleCheckbox.IsChecked = true;
                    view.MaleCheckbox.IsChecked = false;
                    break;

            }
        }

        public GenderControl()
        {
            InitializeComponent();

            MaleTapGestureRecognizer.Command = new Command(() =>
            {
                // Returns early when this option is already checked, so a tap can switch the
                // choice but never clear it.
                if (MaleCheckbox.IsChecked) return;
                Value = Gender.Male;
            });

            FemaleTapGestureRecognizer.Command = new Command(() =>
            {
                if (FemaleCheckbox.IsChecked) return;
                Value = Gender.Female;
            });
        }

    }
}
