/*
 * Checks the workspace selector, the side menu, the dashboard strip and the page history, all
 * through the screen text the device returns. Most tests open the default workspace, change
 * settings through ChangeSettings, and then check how the menu, swipes and the back command
 * respond. Some steps tap or type by a screen line number that LineNumber finds from the end of
 * that line's text, such as an entry known only by its value.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Beltetro.Tests
{
    public class DashboardTests
    {
        /// <summary>
        /// These are the titles of the default workspace's two dashboards; finding one in a screen
        /// shows which dashboard is open.
        /// </summary>
        const string SalesPage = "== Sales overview [ObririoCustomerDashItemsPage]";
        const string StockPage = "== Stock [ObririoCustomerDashItemsPage]";

        /// <summary>The number of the first line of the screen that ends with the text.</summary>
        static string LineNumber(string screen, string text) =>
            screen.Split('\n').First(l => l.TrimEnd('\r').EndsWith(text)).Trim().Split(' ')[0];

        /// <summary>Opens the settings from the dashboard's toolbar, changes them on a tab and goes back.</summary>
        static async Task<string> ChangeSettings(AppSession s, string tab, params string[] commands)
        {
            // Settings opens from the toolbar, and each command runs on the chosen tab. The screen
            // after back is returned so a caller can check where it lands.
            await s.Do("tap Settings");
            await s.Do("tap " + tab);
            foreach (var command in commands)
            {
                await s.Do(command);
            }
            return await s.Do("back");
        }

        [Fact]
        public async Task WorkspacesListed_TapOpensFirstDashboard_ActiveOneMarked()
        {
            // Signing in without choosing a workspace shows the selector. Carriage returns are
            // dropped so that the line end after the name matches on either line ending, which
            // shows the name stands alone on its line.
            using var s = new AppSession();
            var list = await s.SignIn();
            Assert.Contains("[WorkspaceSelectorPage]", list);
            Assert.Contains("label Demo Trading\n", list.Replace("\r", ""));
            Assert.Contains("label 06/02/2023 14:00:00", list);

            Assert.Contains(SalesPage, await s.Do("tap Demo Trading"));
            // Choosing the workspace again from the drawer returns to the selector, where only the
            // open workspace is marked blue.
            await s.Do("tap drawer");
            var selector = await s.Do("tap Demo Trading");
            Assert.Contains("[WorkspaceSelectorPage]", selector);
            Assert.Contains("label Demo Trading (blue)", selector);
            Assert.DoesNotContain("label Northwind Services (blue)", selector);
            // Splitting on the text gives one more part than there are occurrences, so 2 means the
            // selector shows exactly two workspace images.
            Assert.Equal(2, selector.Split("image stream").Length - 1);
        }

        [Fact]
        public async Task MenuShowsWorkspaceAndItemsByDashboard_TapsOpenThem()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            var menu = await s.Do("tap drawer");
            Assert.Contains("[MainHamburgerPage]", menu);
            Assert.Contains("label Demo Trading", menu);
            Assert.Contains("label Quantity by product", menu);
            Assert.Contains("label 1.0.0.0", menu);
            Assert.DoesNotContain("Product orders", menu); // NavLevel 2 only with "Filter by context"

            Assert.Contains(StockPage, await s.Do("tap " + LineNumber(menu, "label Stock")));
            await s.Do("tap drawer");
            Assert.Contains("== Products [SfGridPage]", await s.Do("tap Products"));
            await s.Do("tap drawer");
            Assert.Contains("[SettingsTabsPage]", await s.Do("tap Settings"));
        }

        [Fact]
        public async Task DashboardShowsTilesAndStrip_StripSwipeRefreshAndHomeWork()
        {
            using var s = new AppSession();
            var dash = await s.OpenWorkspace();
            Assert.Contains("label 8 products", dash);                  // text tile
            Assert.Contains("label 7 orders", dash);                    // data box
            Assert.Contains("label Electronics", dash);                 // chart values
            Assert.Contains("cell 0,0 Standing desk", dash);            // grid values
            Assert.Contains("label Sales overview (white)", dash);      // the strip marks the open dashboard

            // Tapping a strip entry opens that dashboard and moves the white mark to it; swiping
            // right then returns to the previous dashboard.
            var stock = await s.Do("tap Stock");
            Assert.Contains(StockPage, stock);
            Assert.Contains("label Stock (white)", stock);
            Assert.Contains(SalesPage, await s.Do("swipe right"));
            Assert.Contains("label 8 products", await s.Do("tap Refresh"));
            Assert.Contains("drawer open", await s.Do("tap Home"));
        }

        [Fact]
        public async Task HistoryGoesBackThroughEarlierPages()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            // Each step adds a page: Sales, then Stock by swiping, then the grid from the menu.
            // Back removes them in reverse order.
            await s.Do("swipe left");
            await s.Do("tap drawer");
            Assert.Contains("[SfGridPage]", await s.Do("tap Quantity by product"));
            Assert.Contains(StockPage, await s.Do("back"));
            Assert.Contains(SalesPage, await s.Do("back"));
        }

        [Fact]
        public async Task SwipePastEitherEndDoesNothing_PlainCellsWhenNotBetterLooking_NoHomeWhenOff()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            // Swiping right on the first dashboard keeps it, and a second left swipe past Stock
            // keeps Stock, so both ends of the strip stop.
            Assert.Contains(SalesPage, await s.Do("swipe right"));
            await s.Do("swipe left");
            Assert.Contains(StockPage, await s.Do("swipe left"));

            // With Better looking dashboard off, the text and data tiles stay but the chart and
            // grid values are gone. With Show Home button off, the toolbar has no Home tool.
            await ChangeSettings(s, "Appearance", "toggle Better looking dashboard");
            await ChangeSettings(s, "Navigation", "toggle Show Home button");
            var plain = await s.Do("swipe right");
            Assert.Contains(SalesPage, plain);
            Assert.Contains("label 7 orders", plain);
            Assert.Contains("label Top products by price", plain);
            Assert.DoesNotContain("cell 0,0", plain);
            Assert.DoesNotContain("Electronics", plain);
            Assert.DoesNotContain("tool Home", plain);
        }

        [Fact]
        public async Task FilterByContextKeepsOnlyTheCurrentDashboardsItems()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            // With Filter by context on, the menu holds only the items of the dashboard in view,
            // here Stock.
            await ChangeSettings(s, "Navigation", "toggle Filter by context");
            await s.Do("swipe left");
            var menu = await s.Do("tap drawer");
            Assert.Contains("label Quantity by product", menu);
            Assert.DoesNotContain("label Top products by price", menu);

            // an item of the dashboard in view opens with the key parameters of that dashboard
            await s.Do("tap Quantity by product");
            await s.Do("tap Office chair");
            await s.Do("tap Product dashboard");
            await s.Do("tap drawer");
            // Opened from the first product's dashboard, the menu item gets that product's key, so
            // the grid lists three rows and no fourth.
            var orders = await s.Do("tap Customers of this product");
            Assert.Contains("cell 3,0 7", orders);
            Assert.DoesNotContain("cell 4,0", orders);
        }

        [Fact]
        public async Task HistoryOffKeepsOnlyNewestPage_ResetOnDashboardMakesItRoot_LengthLimits()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            // With Reset history on dashboard, the dashboard reached by swiping becomes the root.
            // One back from the grid reaches Stock, and a second back stays there.
            await ChangeSettings(s, "Navigation", "toggle Reset history on dashboard");
            await s.Do("swipe left");
            await s.Do("tap drawer");
            await s.Do("tap Quantity by product");
            Assert.Contains(StockPage, await s.Do("back"));
            Assert.Contains(StockPage, await s.Do("back"));

            await s.Do("tap Settings");
            var nav = await s.Do("tap Navigation");
            await s.Do("toggle Reset history on dashboard");
            // The history length entry, found by its shown value 10, is set to 2. Only the
            // dashboard and the grid are then kept: one back reaches Sales and the next has
            // nowhere further to go.
            await s.Do($"type {LineNumber(nav, "entry: 10")} 2");
            await s.Do("back");
            await s.Do("swipe right");
            await s.Do("tap drawer");
            await s.Do("tap Quantity by product");
            Assert.Contains(SalesPage, await s.Do("back"));
            Assert.Contains(SalesPage, await s.Do("back"));

            // With History enabled off, only the newest page is kept, so back after swiping to
            // Stock stays on Stock.
            await ChangeSettings(s, "Navigation", "toggle History enabled");
            await s.Do("swipe left");
            Assert.Contains(StockPage, await s.Do("back"));
        }

        [Fact]
        public async Task SecondWorkspaceOpensWithoutError_MenuFollowsIt()
        {
            using var s = new AppSession();
            // Another user signs in and opens the other workspace. Its first dashboard must load
            // without error text, and the menu must name this workspace and its items rather than
            // the default workspace.
            await s.SignIn("anna", "Anna2024");
            var dash = await s.Do("tap Northwind Services");
            Assert.Contains("== Contacts [ObririoCustomerDashItemsPage]", dash);
            Assert.DoesNotContain("Error", dash);
            Assert.Contains("cell 0,0 Acme Corp", dash);
            var menu = await s.Do("tap drawer");
            Assert.Contains("label Northwind Services", menu);
            Assert.Contains("label Score by company", menu);
            Assert.DoesNotContain("Demo Trading", menu);
        }
    }
}
