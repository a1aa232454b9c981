/*
 * Fills a list cell for a news or event entry: on each activation it copies the view model's
 * image, title, formatted date and excerpt into the XAML controls once, without live bindings.
 */
using FFImageLoading.Forms;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuabeDex.Controls;
using QuabeDex.Extensions;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsItemView : ExtViewCell<NewsItemViewModel>
    {
        public NewsItemView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // A null or malformed URI sets the source to null, which clears any image shown
                // earlier.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                {
                    ImgNews.Source = ViewModel.ImageUri;
                }
                else
                {
                    ImgNews.Source = null;
                }
                LblTitle.Text = ViewModel.Title;
                LblDate.Text = ViewModel.Date.ToDateName();
                LblContent.Text = ViewModel.Content;
            });
        }
    }
}
