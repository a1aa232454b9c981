/*
 * Code-behind for a tweet cell showing four images, filled from the view model's media list when
 * the view activates.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tweet4ImageTextView : TweetTextItemView
    {
        public Tweet4ImageTextView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Indexes 0 to 3 assume the media list holds at least four entries.
                this.Image1.Source = ViewModel.Media[0].Source;
                this.Image2.Source = ViewModel.Media[1].Source;
                this.Image3.Source = ViewModel.Media[2].Source;
                this.Image4.Source = ViewModel.Media[3].Source;
            });
        }
    }
}
