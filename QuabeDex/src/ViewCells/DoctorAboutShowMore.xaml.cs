/*
 * Toggles a view between a short and a full text: the IsExpand setter swaps which of two labels is
 * visible, sets the caption from two translated strings and rotates the image, while the button
 * command flips that flag on the main thread.
 */
using QuabeDex.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorAboutShowMore : ContentView
    {
        private const string _DownArrow = "\uF107";
        private const string _UpArrow = "\uF106";
        private string _Expand;
        private string _Collapse;
        private bool _IsExpand;

        public DoctorAboutShowMore()
        {
            InitializeComponent();
            _Expand = new TranslateExtension { Text = "DOCTOR_ABOUT_SHOW_MORE" }.ProvideValue(null);
            _Collapse = new TranslateExtension { Text = "DOCTOR_ABOUT_COLLAPSE" }.ProvideValue(null);
            // Runs the setter so the view starts collapsed; this must come after the translated
            // strings are loaded, since the setter reads them.
            IsExpand = false;

            ShowMoreButton.Command = new Command(() => 
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    IsExpand = !IsExpand;
                });
            });
        }

        public bool IsExpand
        {
            get => _IsExpand;
            set
            {
                _IsExpand = value;
                Label.Text = IsExpand ? _Collapse : _Expand;

                ContentLabel1.IsVisible = !IsExpand;
                ContentLabel2.IsVisible = IsExpand;

                // The image turns 180 degrees while expanded.
                Image.Rotation = (IsExpand) ? 180 : 0;
            }
        }

    }

}
