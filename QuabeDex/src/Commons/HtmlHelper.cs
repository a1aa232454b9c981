using QuabeDex.Modules.Information.HtmlTemplates;

namespace QuabeDex.Commons
{
    /// <summary>
    /// Builds the pages the app shows in web views: the content comes inside the app's base style
    /// (fonts, bootstrap and the body font), whose files are loaded relative to the web view's
    /// BaseUrl.
    /// </summary>
    public static class HtmlHelper
    {
        /// <summary>
        /// A full page around the given body HTML; style, if given, goes into the head after the
        /// base style, so its rules win.
        /// </summary>
        public static string WrapHtml(string body, string style = null)
        {
            return "<!DOCTYPE html><html><head>"
                + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">"
                + new BaseStyle().GenerateString()
                + style
                + "</head><body>"
                + body
                + "</body></html>";
        }

        /// <summary>
        /// WrapHtml with every line of the body centred.
        /// </summary>
        public static string WrapHtmlCenter(string body)
        {
            return WrapHtml("<div style=\"text-align: center;\">" + body + "</div>");
        }

        /// <summary>
        /// The style of the detail pages (article, event, promo, service): a full-width banner, the
        /// header with its title, category and date, a rule under it, and the content below.
        /// </summary>
        public static string GetDetailHtmlStyle()
        {
            return @"<style>
        body { margin: 0; padding: 0; }
        .banner { width: 100%; height: auto; display: block; }
        .banner-empty { height: 16px; }
        .header { padding: 16px 20px 0 20px; }
        .header-title { font-weight: bold; font-size: 20px; color: #45545B; }
        .header-category { font-size: 12px; color: #0089CF; margin-right: 8px; }
        .header-date { font-size: 12px; color: #8A9499; }
        .h-line { height: 1px; background-color: #E0E4E6; margin-top: 12px; }
        .detail-content { padding: 16px 20px; color: #45545B; }
        .detail-content img { max-width: 100%; height: auto; }
</style>";
        }
    }
}
