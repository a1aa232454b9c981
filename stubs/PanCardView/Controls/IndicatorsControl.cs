// Stand-in for PanCardView.Controls.IndicatorsControl: the carousel's position dots, keeping their two styles.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : View
    {
        public static readonly BindableProperty SelectedIndicatorStyleProperty =
            BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null);

        public static readonly BindableProperty UnselectedIndicatorStyleProperty =
            BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null);

        /// <summary>
        /// The dot of the shown item.
        /// </summary>
        public Style SelectedIndicatorStyle
        {
            get => (Style)GetValue(SelectedIndicatorStyleProperty);
            set => SetValue(SelectedIndicatorStyleProperty, value);
        }

        /// <summary>
        /// The other items' dots.
        /// </summary>
        public Style UnselectedIndicatorStyle
        {
            get => (Style)GetValue(UnselectedIndicatorStyleProperty);
            set => SetValue(UnselectedIndicatorStyleProperty, value);
        }
    }
}
