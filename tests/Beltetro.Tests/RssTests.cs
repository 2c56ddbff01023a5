/*
 * Checks the news feed pages reached from dashboard tiles: a feed page, its item detail, and the
 * tabbed page of all feeds. It also checks opening a link in an in-app web page or in the browser,
 * and a feed whose server answers with an error. Each test opens a workspace first. The
 * failing-feed test picks Northwind Services, whose tile leads to the failing feed.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Beltetro.Tests
{
    public class RssTests
    {
        /// <summary>The number of the screen line right after the one that contains text (a switch after its label).</summary>
        static string NumberAfter(string screen, string text)
        {
            // Takes the first screen line containing the text, reads the number at the start of
            // the trimmed line and adds one. For example, a line ' 7 label Open web in browser'
            // gives "8", the number of the switch that follows. It throws if no line matches or if
            // the line does not start with a number.
            var line = screen.Split('\n').First(l => l.Contains(text));
            return (int.Parse(line.Trim().Split(' ')[0]) + 1).ToString();
        }

        [Fact]
        public async Task NewsActionShowsItsFeed_AllFeedsAsTabs_TapOpensDetail()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();

            // The tile's only action is "Supplier news": its feed opens, items shown at once.
            var screen = await s.Do("tap Stock by category");
            Assert.Contains("== Supplier news [RSSFeedPage]", screen);
            Assert.Contains("label New standing desks arrive", screen);
            Assert.Contains("label The new standing desk range is in stock from next week.", screen);
            // The list entry shows the item's image address and its age in words.
            Assert.Contains("/img/5e1a0001-0000-4000-8000-000000000007.png", screen);
            Assert.Contains("years ago", screen);

            // Tapping an item by its title opens its detail page with the full text and an Open
            // link button.
            screen = await s.Do("tap Lamp prices fall");
            Assert.Contains("== Lamp prices fall [RSSFeedDetailPage]", screen);
            Assert.Contains("label Desk and floor lamps are 10% cheaper this month.", screen);
            Assert.Contains("button Open link", screen);

            await s.Do("back");
            screen = await s.Do("tap All feeds");
            // The tabbed page titled OBRIRIO One lists each feed as a tab.
            Assert.Contains("== OBRIRIO One [RSSMainPage]", screen);
            Assert.Contains("tab Partner feed", screen);
            Assert.Contains("label Delivery times over Easter", screen);

            // Each tab keeps its own feed.
            screen = await s.Do("tap Company blog");
            Assert.Contains("== Company blog [RSSFeedPage]", screen);
            Assert.Contains("label Our second warehouse opens", screen);
            // Lamp prices fall belongs to Supplier news, so its absence shows the blog tab does
            // not mix in other feeds.
            Assert.DoesNotContain("Lamp prices fall", screen);
        }

        [Fact]
        public async Task OpenLink_InWebPage_OrInBrowserBySetting()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Stock by category");
            await s.Do("tap New standing desks arrive");

            // By default, Open link shows the page inside the app with a Share tool and no Refresh
            // tool; Share hands the address out, printed as OPEN URL.
            var screen = await s.Do("tap Open link");
            Assert.Contains("== New standing desks arrive [WebViewPage]", screen);
            Assert.Contains("web https://example.com/news/standing-desks", screen);
            Assert.Contains("tool Share", screen);
            Assert.DoesNotContain("tool Refresh", screen);
            Assert.Contains("OPEN URL: https://example.com/news/standing-desks", await s.Do("tap Share"));

            await s.Do("back");
            await s.Do("tap Settings");
            screen = await s.Do("tap Navigation");
            // The switch has no name of its own, so it is toggled by the number that follows its
            // label's line.
            await s.Do("toggle " + NumberAfter(screen, "Open web in browser"));
            await s.Do("back");

            // Now the image tap (like "Open link") goes to the browser and the item stays shown.
            screen = await s.Do("tap http://127.0.0.1");
            Assert.Contains("OPEN URL: https://example.com/news/standing-desks", screen);
            Assert.Contains("[RSSFeedDetailPage]", screen);
        }

        [Fact]
        public async Task FeedThatFails_SaysSo_AndPageStaysUsable()
        {
            using var s = new AppSession();
            // Northwind Services is the workspace whose '4 contacts' tile leads to the failing
            // feed.
            await s.OpenWorkspace("Northwind Services");

            var screen = await s.Do("tap 4 contacts");
            Assert.Contains("== Partner news [RSSFeedPage]", screen);
            // The alert carries the feed's status and body text, and the feed page stays open
            // behind it.
            Assert.Contains("ALERT Error on refresh: The feed answered 503 Service Unavailable: The partner feed is unavailable.", screen);

            await s.Do("answer OK");
            // After OK the page still answers commands, and All feeds loads the other feeds.
            screen = await s.Do("tap All feeds");
            Assert.Contains("== OBRIRIO One [RSSMainPage]", screen);
            Assert.Contains("label New standing desks arrive", screen);
        }
    }
}
