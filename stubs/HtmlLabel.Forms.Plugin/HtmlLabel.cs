// Stand-in for the HtmlLabel control (RSS summaries in RSSFeedPage/RSSFeedDetailPage): a Label
// whose Text is HTML, shown as formatted text: <b>/<strong> bold, <i>/<em> italic, <br> and the end
// of a block (p, div, li, h1-h6) as a line break, other tags dropped and entities decoded.
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
        public static new readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(HtmlLabel), null, propertyChanged: OnTextChanged);

        static readonly Regex Tokens = new Regex(@"<(/?)\s*([a-zA-Z0-9]+)[^>]*>|[^<]+|<", RegexOptions.Compiled);

        /// <summary>The HTML to show.</summary>
        public new string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Label)bindable).FormattedText = newValue == null ? null : Render((string)newValue);
        }

        static FormattedString Render(string html)
        {
            var result = new FormattedString();
            int bold = 0, italic = 0;
            foreach (Match token in Tokens.Matches(html))
            {
                var tag = token.Groups[2].Value.ToLowerInvariant();
                var closing = token.Groups[1].Value == "/";
                if (!token.Groups[2].Success)
                {
                    var text = WebUtility.HtmlDecode(Regex.Replace(token.Value, @"\s+", " "));
                    result.Spans.Add(new Span
                    {
                        Text = text,
                        FontAttributes = (bold > 0 ? FontAttributes.Bold : FontAttributes.None) | (italic > 0 ? FontAttributes.Italic : FontAttributes.None)
                    });
                }
                else if (tag == "b" || tag == "strong")
                    bold += closing ? -1 : 1;
                else if (tag == "i" || tag == "em")
                    italic += closing ? -1 : 1;
                else if (tag == "br" || (closing && Regex.IsMatch(tag, "^(p|div|li|h[1-6])$")))
                    result.Spans.Add(new Span { Text = "\n" });
            }
            // A closing block tag at the very end adds no empty last line.
            while (result.Spans.Count > 0 && result.Spans[result.Spans.Count - 1].Text == "\n")
                result.Spans.RemoveAt(result.Spans.Count - 1);
            return result;
        }
    }
}
