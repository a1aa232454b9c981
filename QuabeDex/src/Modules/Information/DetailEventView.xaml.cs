/*
 * Shows one event in a web view. The view model builds the HTML page once, in its constructor: a
 * banner, a header and a label/value grid of date, time, location and speaker, followed by the
 * description. When the view is activated it assigns that page and the back command to its
 * controls. An analytics event with the event id is sent on each activation. Missing title, time,
 * location or speaker values are shown as "-".
 */
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Splat;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeDex.Commons;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using QuabeDex.Resx;
using RxNavigation;
using Event = QuabeDex.Data.Models.Articles.Event;
using QuabeDex.NativeFeatures;
using System.Reactive.Subjects;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailEventView : BaseContentView<DetailEventViewModel>
    {
        public DetailEventView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // ViewModel must already be assigned when activation fires, because both values
                // are read from it here.
                BackButton.Command = ViewModel.GoBack;
                ContentWebView.Source = ViewModel.Content;
            });
        }
    }

    public class DetailEventViewModel : BaseViewModel
    {
        private readonly ILocalFileProvider _LocalFileProvider;

        public DetailEventViewModel(Event @event, ILocalFileProvider localFileProvider = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Detail Event")
        {
            // An injected provider takes precedence; otherwise the provider comes from Splat's
            // locator.
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            Event = @event;
            // Because ?? binds tighter than ?:, a null Image gives false. A well-formed Uri gives
            // an encoded img tag; otherwise an empty banner placeholder div keeps the header
            // layout.
            var bannerContent = Event.Image?.IsWellFormedOriginalString() ?? false ? $"<img src=\"{WebUtility.HtmlEncode(Event.Image.ToString())}\" class=\"banner\">" : "<div class=\"banner-empty\"></div>";

            // The category label comes from resources rather than a caller-supplied title. The
            // header date is CreatedAt, while the grid shows EventDate with the weekday. The div1
            // to div8 classes pair each resource label with its value in order. Text values are
            // HTML-encoded after falling back to "-" when null, and the description is inserted as
            // markup.
            var htmlString = @"
" + bannerContent + @"
    <div class=""header"">
        <label class=""header-title"">" + WebUtility.HtmlEncode(Event.Title ?? "-") + @"</label>
        <br/>
        <label>
            <span class=""header-category"">" + AppResources.EVENT + @"</span>
            <span class=""header-date"">" + Event.CreatedAt.ToDateName() + @"</span>
        </label>
        <div class=""h-line""></div>
        <div class='header-detail-container'>
            <div class='div1 header-detail-label'>
                " + AppResources.EVENT_DATE_TITLE_CAPS + @"
            </div>
            <div class='div2'>" + Event.EventDate.ToDateNameWithDay() + @"</div>
            <div class='div3 header-detail-label'>" + AppResources.TIME + @"</div>
            <div class='div4'>" + WebUtility.HtmlEncode(Event.EventTime ?? "-") + @"</div>
            <div class='div5 header-detail-label'>" + AppResources.LOCATION + @"</div>
            <div class='div6'>" + WebUtility.HtmlEncode(Event.Location ?? "-") + @"</div>
            <div class='div7 header-detail-label'>" + AppResources.SPEAKER + @"</div>
            <div class='div8'>" + WebUtility.HtmlEncode(Event.Speaker ?? "-") + @"</div>
        </div>
    </div>
    <div class=""detail-content"">
" + Event.Description + @"
    </div>
";
            // BaseUrl makes relative references inside the wrapped page resolve against the local
            // base path.
            Content = new HtmlWebViewSource
            {
                BaseUrl = _LocalFileProvider.GetBasePath(),
                Html = HtmlHelper.WrapHtml(htmlString, HtmlHelper.GetDetailHtmlStyle())
            };
            this.WhenActivated(disposable =>
            {
                // This handler fires again on each reactivation, so every return to the page logs
                // another detail_event.
                FirebaseAnalyticService.SendEvent("detail_event",
                    "event_id", Event.Id.ToString());
            });
        }

        public Event Event { get; }

        public HtmlWebViewSource Content { get; }
    }
}
