/*
 * Renders a list of services as a complete HTML document. The head holds the shared style and then
 * this page's own CSS. The body holds one title per group, followed by one tappable row per
 * service in that group. Markup goes out through WriteLiteral and every data value through Write,
 * so titles, ids and image paths are HTML-encoded.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeDex.Data.Models.Hospitals;

namespace QuabeDex.Modules.Information.HtmlTemplates
{
    /// <summary>
    /// The clinic services page: each group under its title, each service of the group as a row.
    /// Tapping a row sends "group id:service id" to the app through the web view's
    /// invokeCSharpAction.
    /// </summary>
    public class BelbelorServiceTemplate : BaseStyleBase
    {
        public IEnumerable<Service> Model { get; set; }

        public override void Execute()
        {
            WriteLiteral("<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
            // The shared style is generated by a separate object, and its text is inserted here as
            // it stands.
            WriteLiteral(new BaseStyle().GenerateString());
            WriteLiteral(@"<style>
        .group { padding: 16px 20px 8px 20px; font-weight: bold; color: #0089CF; }
        .service { display: flex; align-items: center; padding: 10px 20px; border-bottom: 1px solid #E0E4E6; color: #45545B; }
        .service img { width: 40px; height: 40px; object-fit: contain; margin-right: 14px; }
</style></head><body>");

            // A null Model gives a body with no groups, and a group whose Services is null shows
            // only its title.
            foreach (var service in Model ?? Enumerable.Empty<Service>())
            {
                WriteLiteral("<div class=\"group\">");
                Write(service.Title);
                WriteLiteral("</div>");

                foreach (var category in service.Services ?? Enumerable.Empty<ServiceCategory>())
                {
                    // For group 3 and service 12 the row calls invokeCSharpAction('3:12'), built
                    // from the group id, a colon and the service id.
                    WriteLiteral("<div class=\"service\" onclick=\"invokeCSharpAction('");
                    Write(service.Id);
                    WriteLiteral(":");
                    Write(category.Id);
                    WriteLiteral("')\">");
                    // Without an image the row shows only its text, with no empty img tag.
                    if (category.Image != null)
                    {
                        WriteLiteral("<img src=\"");
                        Write(category.Image);
                        WriteLiteral("\">");
                    }
                    WriteLiteral("<span>");
                    Write(category.Title);
                    WriteLiteral("</span></div>");
                }
            }

            WriteLiteral("</body></html>");
        }
    }
}
