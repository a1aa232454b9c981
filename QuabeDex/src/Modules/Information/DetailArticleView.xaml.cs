/*
 * Shows one news article in a web view. The view model builds the whole HTML page once, in its
 * constructor, from the News item and the category title. The view hooks that page and the back
 * command to its controls when it is activated. An analytics event with the article id is sent on
 * each activation.
 */
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using QuabeDex.Resx;
using Xamarin.Forms.Xaml;
using Splat;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Net;
using QuabeDex.Commons;
using QuabeDex.NativeFeatures;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;
using Xamarin.Forms;
using Lorvobex.ViewBaseModule;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailArticleView : BaseContentView<DetailArticleViewModel>
    {
        public DetailArticleView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Both values are read from ViewModel inside the activation handler, so the view
                // model must be set before the view is activated.
                BackButton.Command = ViewModel.GoBack;
                ContentWebView.Source = ViewModel.Content;
            });
        }
    }

    public class DetailArticleViewModel : BaseViewModel
    {
        private readonly ILocalFileProvider _LocalFileProvider;

        public DetailArticleViewModel(string title, News news, ILocalFileProvider localFileProvider = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, $"Detail {title}")
        {
            // An injected provider takes precedence; otherwise the one registered in Splat's
            // locator supplies the base path used for the page below.
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            var myTI = new System.Globalization.CultureInfo("en-US", false).TextInfo;
            // ToTitleCase leaves all-upper-case words as they are, so the title is lowered first:
            // "LATEST NEWS" becomes "latest news" and then "Latest News". A fixed en-US culture
            // that ignores user overrides keeps the result the same on every device.
            Title = myTI.ToTitleCase(title.ToLowerInvariant());
            News = news;
            // The ?? operator binds tighter than ?:, so a null Image counts as false. Only a
            // well-formed image Uri gives an img tag; anything else gives an empty placeholder div
            // with its own class.
            var bannerContent = news.Image?.IsWellFormedOriginalString() ?? false ? $"<img src=\"{WebUtility.HtmlEncode(news.Image.ToString())}\" class=\"banner\">" : "<div class=\"banner-empty\"></div>";
            // The article title and category are HTML-encoded before insertion, while the
            // description is placed into the page as markup.
            var htmlString = @"
" + bannerContent + @"
    <div class=""header"">
        <label class=""header-title"">" + WebUtility.HtmlEncode(news.Title) + @"</label>
        <br/>
        <label>
            <span class=""header-category"">" + WebUtility.HtmlEncode(Title) + @"</span>
            <span class=""header-date"">" + news.CreatedAt.ToDateName() + @"</span>
        </label>
        <div class=""h-line""></div>
    </div>
    <div class=""detail-content"">
" + news.Description + @"
    </div>
";
            // BaseUrl lets relative paths in the wrapped page, such as stylesheets or images,
            // resolve against the local base path.
            Content = new HtmlWebViewSource
            {
                Html = HtmlHelper.WrapHtml(htmlString, HtmlHelper.GetDetailHtmlStyle()),
                BaseUrl = _LocalFileProvider.GetBasePath()
            };
            this.WhenActivated(disposable =>
            {
                // This handler runs on every activation, so returning to the page logs another
                // detail_article event for the same id.
                FirebaseAnalyticService.SendEvent("detail_article",
                    "article_id", News.Id.ToString());
            });
        }

        public string Title { get; }

        public HtmlWebViewSource Content { get; }

        public News News { get; }
    }
}
