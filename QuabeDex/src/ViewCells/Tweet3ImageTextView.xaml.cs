/*
 * Shows a tweet cell with three images: on activation it copies the first three view model media
 * sources, in order, into the three XAML image controls.
 */
namespace QuabeDex.ViewCells
{
    using System.Reactive.Linq;
    using ReactiveUI;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tweet3ImageTextView : TweetTextItemView
    {
        public Tweet3ImageTextView()
        {
            this.InitializeComponent();

            this.WhenActivated(
                disposable =>
                    {
                        // ViewModel must already be assigned when activation fires, and Media
                        // needs at least three entries or indexing throws.
                        this.Image1.Source = this.ViewModel.Media[0].Source;
                        this.Image2.Source = this.ViewModel.Media[1].Source;
                        this.Image3.Source = this.ViewModel.Media[2].Source;
                    });
        }
    }
}
