/*
 * Xamarin.Forms view whose two bindable properties push new values into its XAML children: a
 * command onto a tap gesture and an integer into a label's text.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelbelorPointButton : ContentView
    {
        /// <summary>
        /// The callback runs only on change; a null or non-command value leaves the gesture without
        /// a command.
        /// </summary>
        public static BindableProperty GoBelbelorPointCommandProperty = BindableProperty.Create(
            nameof(GoBelbelorPointCommand), typeof(ICommand), typeof(BelbelorPointButton), propertyChanged: (b, o, n) =>
            {
                (b as BelbelorPointButton).BelbelorPointTapGesture.Command = n as ICommand;
            });

        public ICommand GoBelbelorPointCommand
        {
            get => (ICommand) GetValue(GoBelbelorPointCommandProperty);
            set => SetValue(GoBelbelorPointCommandProperty, value);
        }
        /// <summary>
        /// The label keeps its XAML text until a value other than the default 0 arrives; setting 5
        /// shows "5".
        /// </summary>
        public static BindableProperty LoyaltyPointProperty = BindableProperty.Create(
            nameof(LoyaltyPoint), typeof(int), typeof(BelbelorPointButton), propertyChanged: (b, o, n) =>
            {
                (b as BelbelorPointButton).LoyaltyPointLabel.Text = n.ToString();
            },defaultValue: 0);

        public int LoyaltyPoint
        {
            get => (int) GetValue(LoyaltyPointProperty);
            set => SetValue(LoyaltyPointProperty, value);
        }
        /// <summary>
        /// This creates the named children that both callbacks use.
        /// </summary>
        public BelbelorPointButton()
        {
            InitializeComponent();
        }
    }
}
