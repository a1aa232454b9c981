// Stand-in for LabelHtml.Forms.Plugin.Abstractions.HtmlLabel: a label whose Text is HTML; the phone renders the markup,
// here the text is kept as it is.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}
