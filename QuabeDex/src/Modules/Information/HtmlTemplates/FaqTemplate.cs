using System.Collections.Generic;
using System.Linq;
using QuabeDex.Data.Models.Faqs;

namespace QuabeDex.Modules.Information.HtmlTemplates
{
    /// <summary>
    /// The FAQ page: one folded card per question, in the given order; tapping a question unfolds
    /// its answer and folds the one open before. Answers are HTML and are written as they come.
    /// </summary>
    public class FaqTemplate : BaseStyleBase
    {
        public IEnumerable<Faq> Model { get; set; }

        public override void Execute()
        {
            WriteLiteral("<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
            WriteLiteral(new BaseStyle().GenerateString());
            WriteLiteral(@"<style>
        .card { border: none; border-bottom: 1px solid #E0E4E6; border-radius: 0; }
        .card-header { background-color: white; border: none; font-weight: bold; color: #45545B; }
        .card-body { color: #45545B; padding-top: 0; }
</style></head><body><div class=""accordion"" id=""faqs"">");

            foreach (var faq in Model ?? Enumerable.Empty<Faq>())
            {
                WriteLiteral("<div class=\"card\"><div class=\"card-header\" data-toggle=\"collapse\" data-target=\"#faq");
                Write(faq.Id);
                WriteLiteral("\">");
                Write(faq.Question);
                WriteLiteral("</div><div id=\"faq");
                Write(faq.Id);
                WriteLiteral("\" class=\"collapse\" data-parent=\"#faqs\"><div class=\"card-body\">");
                WriteLiteral(faq.Answer);
                WriteLiteral("</div></div></div>");
            }

            WriteLiteral("</div></body></html>");
        }
    }
}
