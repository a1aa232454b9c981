/*
 * Renders a news promo as a horizontal item. The view model copies the title, formatted update
 * date and image URI from a News item and builds a command that pushes a promo detail page. When a
 * non-null view model is assigned, the view copies these values into its controls once and binds
 * its tap gesture to that command.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using QuabeDex.Modules.Information;
using ReactiveUI;
using ReactiveUI.XamForms;
using RxNavigation;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoHorizontalItemView : ReactiveContentView<PromoHorizontalItemViewModel>
    {
        public PromoHorizontalItemView()
        {
            InitializeComponent();

            // Runs for the current view model and for each later non-null one. The properties are
            // get-only, so one copy per assignment is enough.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // The image is set only for a non-null, well-formed URI. Otherwise the
                    // previous source stays in place.
                    if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                        BannerImage.Source = ImageSource.FromUri(ViewModel.ImageUri);

                    TitleLabel.Text = ViewModel.Title;
                    DateLabel.Text = ViewModel.Date;
                    OpenDetailGestureRecognizer.Command = ViewModel.OpenDetail;
                });
        }
    }

    public class PromoHorizontalItemViewModel : ReactiveObject
    {
        public PromoHorizontalItemViewModel(News promo)
        {
            Promo = promo;
            Title = promo.Title;
            Date = promo.UpdatedAt.ToDateName();
            ImageUri = promo.Image;

            // The service is resolved from Splat's locator at construction, so it must be
            // registered before any item is created.
            var viewStackService = Locator.Current.GetService<IViewStackService>();
            OpenDetail = ReactiveCommand.CreateFromObservable(() => viewStackService.PushPage(new DetailPromoViewModel(promo, null, null, null, null, null, null), null, false, true));
        }

        public News Promo { get; }

        public string Title { get; }

        public string Date { get; }

        public Uri ImageUri { get; }

        public ReactiveCommand<Unit, Unit> OpenDetail { get; }
    }
}
