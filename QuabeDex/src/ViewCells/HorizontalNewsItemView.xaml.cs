/*
 * Shows one news item as a square tile whose content and styling come from its view model.
 * Whenever a non-null view model is assigned, the view binds its size, fills the title and image,
 * wires the tap command, and sets colors.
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
    public partial class HorizontalNewsItemView : ReactiveContentView<HorizontalNewsItemViewModel>
    {
        public HorizontalNewsItemView()
        {
            InitializeComponent();
            
            // Runs for every non-null view model assigned, including later replacements.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(
                    x =>
                    {
                        this.OneWayBind(ViewModel, vm => vm.ItemWidth, v => v.WidthRequest);
                        // Width and height both follow ItemWidth, so the tile stays square.
                        this.OneWayBind(ViewModel, vm => vm.ItemWidth, v => v.HeightRequest);

                        LblTitle.Text = x.Title;
                        // A null URI gives false through ?? and leaves the image source unchanged.
                        if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                        {
                            ImgNews.Source = ImageSource.FromUri(ViewModel.ImageUri);
                        }

                        OpenDetailNewsTapGestureRecognizer.Command = ViewModel.OpenDetailNews;
                        // With white text, the title and border both turn white and the title gets
                        // a 15-unit top margin. Otherwise only the border takes the color.
                        if (x.TextColor == Color.White)
                        {
                            LblTitle.TextColor = FrameRead.BorderColor = x.TextColor;
                            LblTitle.Margin = new Thickness(0, 15, 0, 0);
                        }
                        else
                        {
                            FrameRead.BorderColor = x.TextColor;
                        }
                    });
        }
    }
}
