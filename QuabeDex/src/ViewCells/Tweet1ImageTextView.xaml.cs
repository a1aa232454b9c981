/*
 * Shows a tweet with one image. On each activation the cell takes that image from the first media
 * item.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tweet1ImageTextView : TweetTextItemView
    {
        public Tweet1ImageTextView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Needs at least one media item, and its Source must be an ImageSource.
                this.Image1.Source = (ImageSource)this.ViewModel.Media[0].Source;
            });
        }
    }
}
