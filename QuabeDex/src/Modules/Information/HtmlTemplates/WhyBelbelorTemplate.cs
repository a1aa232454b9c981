/*
 * Renders one WhyBelbelor as a complete HTML document, using the shared style and this page's own
 * CSS. The banner image appears only when Image is set. A null Model gives a page with an empty
 * title and empty content.
 */
using QuabeDex.Data.Models.Informations;

namespace QuabeDex.Modules.Information.HtmlTemplates
{
    /// <summary>
    /// The "why us" page: the header picture, the title and the HTML body as it comes.
    /// </summary>
    public class WhyBelbelorTemplate : BaseStyleBase
    {
        public WhyBelbelor Model { get; set; }

        public override void Execute()
        {
            WriteLiteral("<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
            WriteLiteral(new BaseStyle().GenerateString());
            WriteLiteral(@"<style>
        body { margin: 0; padding: 0; }
        .banner { width: 100%; height: auto; display: block; }
        .title { font-weight: bold; font-size: 20px; color: #45545B; padding: 16px 20px 0 20px; }
        .content { padding: 16px 20px; color: #45545B; }
        .content img { max-width: 100%; height: auto; }
</style></head><body>");

            if (Model?.Image != null)
            {
                WriteLiteral("<img class=\"banner\" src=\"");
                Write(Model.Image);
                WriteLiteral("\">");
            }

            WriteLiteral("<div class=\"title\">");
            // The title goes out encoded. The description goes out through WriteLiteral so its
            // markup stays markup, and the .content img rule scales its pictures to the page
            // width.
            Write(Model?.Title);
            WriteLiteral("</div><div class=\"content\">");
            WriteLiteral(Model?.Description);
            WriteLiteral("</div></body></html>");
        }
    }
}
