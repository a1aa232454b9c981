/*
 * Shows a tweet cell with two images: when the view activates, the first two media sources from
 * its view model are copied into the XAML image controls.
 */
namespace QuabeDex.ViewCells
{
    using System.Reactive.Linq;
    using ReactiveUI;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tweet2ImageTextView : TweetTextItemView
    {
        public Tweet2ImageTextView()
        {
            this.InitializeComponent();

            this.WhenActivated(
                disposable =>
                    {
                        // Runs on each activation, so ViewModel must be set and Media must hold at
                        // least two items.
                        this.Image1.Source = this.ViewModel.Media[0].Source;
                        this.Image2.Source = this.ViewModel.Media[1].Source;
                    });
        }
    }
}
