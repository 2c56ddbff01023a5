// Stand-in for the HtmlLabel control (RSS summaries in RSSFeedPage/RSSFeedDetailPage): a Label
// whose Text is shown as given, markup included.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}
