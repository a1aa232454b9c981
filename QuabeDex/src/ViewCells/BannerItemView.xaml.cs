/*
 * Shows a banner image once a view model is assigned, loading the picture from the model's URI.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerItemView : ReactiveContentView<BannerItemViewModel>
    {
        public BannerItemView()
        {
            InitializeComponent();
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // A null URI, or one whose original string is not well formed, leaves the
                    // current image source unchanged.
                    if (ViewModel.ImageUri?.IsWellFormedOriginalString() == true)
                    {
                        BannerImage.Source = ImageSource.FromUri(ViewModel.ImageUri);
                    }
                });
        }
    }
}
