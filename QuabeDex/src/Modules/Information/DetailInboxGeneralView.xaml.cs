/*
 * Fills an inbox detail screen from its view model each time the view activates, binding the back
 * command and the title, date and description labels. An image that is present and a well-formed
 * URI is loaded as a banner scaled to the page width once it loads. Otherwise the banner is kept
 * as a short fixed strip.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using QuabeDex.Extensions;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailInboxGeneralView : BaseContentView<DetailInboxGeneralViewModel>
    {
        public DetailInboxGeneralView()
        {
            InitializeComponent();

            // The subscription made in here is disposed when the view deactivates, so repeated
            // activations don't stack Success handlers.
            this.WhenActivated(disposable =>
            {
                BackButton.Command = ViewModel.GoBack;
                TitleLabel.Text = ViewModel.Inbox.Title;
                DateLabel.Text = ViewModel.Inbox.CreatedAt.ToDateName();
                ContentLabel.Text = ViewModel.Inbox.Description;
                // A null image and a malformed URI both fall through to the else branch via the ??
                // false.
                if (ViewModel.Inbox.Image?.IsWellFormedOriginalString() ?? false)
                {
                    // Subscribing before Source is assigned means the handler is already attached
                    // when loading starts.
                    Observable.FromEventPattern<CachedImageEvents.SuccessEventArgs>(h => BannerImage.Success += h,
                            h => BannerImage.Success -= h)
                        .Subscribe(x =>
                        {
                            var args = x.EventArgs;
                            var width = args.ImageInformation.OriginalWidth;
                            var height = args.ImageInformation.OriginalHeight;
                            var parentWidth = Application.Current.MainPage.Width;
                            BannerImage.WidthRequest = parentWidth;
                            // Keeps the aspect ratio: a 1200x600 image on a 400-wide page gets 400
                            // / 1200 * 600 = 200.
                            BannerImage.HeightRequest = (parentWidth / width) * height;
                        })
                        .DisposeWith(disposable);
                    BannerImage.Source = ViewModel.Inbox.Image;
                }
                else
                {
                    // With no usable image, the banner only reserves 30 units of height.
                    BannerImage.HeightRequest = 30;
                }
            });
        }
    }
}
