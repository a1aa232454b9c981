/*
 * Shows a hospital banner image by applying the attached view model's URI as the image source each
 * time a non-null view model is set.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HospitalBannerItemView : ReactiveUI.XamForms.ReactiveContentView<HospitalBannerItemViewModel>
    {
        public HospitalBannerItemView()
        {
            InitializeComponent();

            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x => {
                    // A null URI falls back to false, and a URI that is not well formed is
                    // skipped, so the current image source stays as it was.
                    if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false) {
                        BannerImage.Source = Xamarin.Forms.ImageSource.FromUri(ViewModel.ImageUri);
                    }
                });
        }
    }
}
