/*
 * Copies a view model's image, title, date and content onto the cell's controls each time the cell
 * is activated, as one-time assignments rather than bindings.
 */
using System.Reactive.Disposables;
using FFImageLoading.Transformations;
using Humanizer;
using QuabeDex.Controls;
using QuabeDex.Extensions;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    public partial class MagazineItemView : ExtViewCell<MagazineItemViewModel>
    {
        public MagazineItemView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // A null ImageUri falls through ?? to false, so the image source is only replaced
                // by a well-formed URI and otherwise keeps whatever source it already had.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                {
                    ImgNews.Source = ViewModel.ImageUri;
                }
                LblTitle.Text = ViewModel.Title;
                LblDate.Text = ViewModel.Date.ToDateName();
                LblContent.Text = ViewModel.Content;
            });
        }
    }
}
