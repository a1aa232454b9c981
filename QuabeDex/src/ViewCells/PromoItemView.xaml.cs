/*
 * Shows one promo banner: each time a non-null view model is assigned, it copies the image, title
 * and date into the XAML elements and points a single tap recognizer at that view model's detail
 * command.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using System.Reactive.Linq;
using ReactiveUI.XamForms;
using System.Reactive;
using RxNavigation;
using Splat;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;

namespace QuabeDex.ViewCells
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoItemView : ReactiveContentView<PromoItemViewModel>
    {
        public PromoItemView()
        {
            // This call must come first, because the subscription below writes to ImgPromo,
            // LblTitle and LblDate, which it creates.
            InitializeComponent();

            // Null view models are filtered out, so clearing ViewModel leaves the last shown
            // values in place.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != default)
                .Subscribe(x =>
                {
                    ImgPromo.Source = x.ImageUri;
                    LblTitle.Text = x.Title;
                    LblDate.Text = x.Date;

                    // The tap recognizer is added only once, and its command follows the
                    // current view model.
                    if (!GestureRecognizers.Any())
                    {
                        GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = ViewModel.GoToDetail
                        });
                    }
                    else if (GestureRecognizers.First() is TapGestureRecognizer tap)
                    {
                        tap.Command = x.GoToDetail;
                    }
                });
        }
    }
}
