/*
 * Checks how a data set is shown and narrowed: dashboard items opening tables, popups or their
 * only action; the grid with typed and styled columns; the list and carousel views; rows per page;
 * full-text search; and the filter page with its conditions and sort fields. Each test reads the
 * screen text the device returns. No finds a screen line's number from its exact text, for taps
 * and long presses by number.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Beltetro.Tests
{
    public class DataViewTests
    {
        /// <summary>The number of the screen line that shows exactly this text.</summary>
        static string No(string screen, string text) =>
            Regex.Match(screen, @"^\s*(\d+)\s+" + Regex.Escape(text) + @"\r?$", RegexOptions.Multiline).Groups[1].Value;

        [Fact]
        public async Task DashboardItemOpensTablePopupOrItsOneAction()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            Assert.Contains("== Products [SfGridPage]", await s.Do("tap Products"));
            await s.Do("back");
            // A dashboard item either opens its table, shows a popup of its actions or opens its
            // one action, as these taps show.
            var popup = await s.Do("tap Orders");
            Assert.Contains("[ActionsPopupPage]", popup);
            Assert.Contains("label New order", popup);
            Assert.Contains("== Orders list [SfGridPage]", await s.Do("tap Orders list"));
            await s.Do("back");
            // The items Stock by category and Top products by price open a feed page and the Stock
            // dashboard, not pages named after themselves.
            Assert.Contains("== Supplier news [RSSFeedPage]", await s.Do("tap Stock by category"));
            await s.Do("back");
            Assert.Contains("== Stock [ObririoCustomerDashItemsPage]", await s.Do("tap Top products by price"));
        }

        [Fact]
        public async Task TableShowsTypedColumnsAndOffersRowAndColumnActions()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            var grid = await s.Do("tap Products");
            // Row 0 is the header, and the hidden key column is left out of it. The Quantity and
            // Web page headers and the Quantity values are italic.
            Assert.Contains("cell 0,0 Name", grid);
            Assert.DoesNotContain("Product no.", grid);
            Assert.Contains("cell 0,2 Quantity (italic)", grid);
            Assert.Contains("cell 0,7 Web page (italic)", grid);
            Assert.Contains("cell 1,2 12 (italic)", grid);
            // Values are formatted by type: the price with two decimals, the date without a time,
            // and the Boolean as a disabled check box.
            Assert.Contains("cell 1,3 149.90", grid);
            Assert.Contains("cell 1,6 02/01/2023", grid);
            Assert.Contains("button [ ] (disabled)", grid);
            Assert.Contains("image " + s.ServerUrl + "/img/", grid);

            var rowActions = await s.Do("tap Office chair");
            Assert.Contains("label Orders of product", rowActions);
            Assert.Contains("label Recalculate stock", rowActions);
            grid = await s.Do("back");
            // Long pressing the first row's italic Quantity cell opens the Recalculate stock form,
            // which is also listed among the row actions.
            Assert.Contains("== Recalculate stock [ObririoEditPage]", await s.Do("longpress " + No(grid, "cell 1,2 12 (italic)")));
            await s.Do("tap Cancel");

            Assert.Contains("[DataPagerView]", await s.Do("tap Show as Carousel"));
            Assert.Contains("[DataListPage]", await s.Do("tap Show as List"));
            Assert.Contains("[SfGridPage]", await s.Do("tap Show as Table"));
            Assert.Contains("== Supplier news [RSSFeedPage]", await s.Do("tap News"));
        }

        [Fact]
        public async Task ListSettingShowsCardsOfCompactFields()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Settings");
            await s.Do("tap Appearance");
            // With the list setting on, Products shows as cards of the compact fields only: header
            // labels, then each row's values, with the price as 149.9 and no Weight field.
            await s.Do("toggle Show list instead of table");
            await s.Do("back");
            var list = await s.Do("tap Products");
            Assert.Contains("== Products [DataListPage]", list);
            Assert.Matches(@"label Name\s+\d+ label Category\s+\d+ label Price\s+\d+ label Photo\s+\d+ row\s+\d+\s+label Office chair\s+\d+\s+label Furniture\s+\d+\s+label 149.9\s", list);
            Assert.DoesNotContain("Weight", list);
            Assert.Contains("label Product details", await s.Do("tap Office chair"));
        }

        [Fact]
        public async Task CarouselShowsOneRecordAndMovesByButtonsAndSwipes()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Products");
            var page = await s.Do("tap Show as Carousel");
            // The carousel shows one record at a time. Prev is disabled on the first of eight, and
            // the web address gets a Web button beside it.
            Assert.Matches(@"label Name\s+\d+ label Office chair\s", page);
            Assert.Contains("button Prev (disabled)", page);
            Assert.Contains("label 1 / 8", page);
            Assert.Matches(@"label https://example.com/products/office-chair\s+\d+ button Web\s", page);
            Assert.Contains("button Details", page);
            Assert.Contains("label 2 / 8", await s.Do("tap Next"));
            // Swiping left moves forward as Next does, and swiping right moves back.
            page = await s.Do("swipe left");
            Assert.Contains("label Desk lamp", page);
            Assert.Contains("label 3 / 8", page);
            Assert.DoesNotMatch(@"label Web page\s+\d+ button Web\s", page);
            Assert.Contains("label 2 / 8", await s.Do("swipe right"));
            Assert.Contains("label Orders of product", await s.Do("tap Standing desk"));
        }

        [Fact]
        public async Task RowsPerPageLimitsTheRowsLoaded()
        {
            using var s = new AppSession();
            // The second workspace's next dashboard holds Calls. At 100 rows per page at least
            // twelve rows load, and picking 10 loads exactly ten.
            await s.OpenWorkspace("Northwind Services");
            await s.Do("swipe left");
            var all = await s.Do("tap Calls");
            Assert.Contains("picker #RowsPerPagePicker: 100", all);
            Assert.Contains("cell 12,0", all);
            var ten = await s.Do("pick RowsPerPagePicker 10");
            Assert.Contains("cell 10,0", ten);
            Assert.DoesNotContain("cell 11,0", ten);
        }

        [Fact]
        public async Task SearchFiltersOnServerAndClearingShowsAllRows()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Products");
            // The search narrows the grid to the two matching products under a Full text label.
            // Typing nothing removes both the filter and its label.
            var found = await s.Do("type GridSearchBar lamp");
            Assert.Contains("label Full text 'lamp'", found);
            Assert.Contains("cell 1,0 Desk lamp", found);
            Assert.Contains("cell 2,0 Floor lamp", found);
            Assert.DoesNotContain("cell 3,0", found);
            var all = await s.Do("type GridSearchBar");
            Assert.Contains("cell 8,0 USB-C hub", all);
            Assert.DoesNotContain("Full text", all);
            // Toggle paging/search hides the search bar, and a second tap shows it again.
            Assert.DoesNotContain("GridSearchBar", await s.Do("tap Toggle paging/search"));
            Assert.Contains("search #GridSearchBar", await s.Do("tap Toggle paging/search"));
        }

        [Fact]
        public async Task FilterPageAddsAndRemovesConditionsAndSortFields()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Products");
            await s.Do("tap Filter");
            // Each Add turns the picked column, condition and value into a filter line: first
            // Category equal to Furniture, then a second condition with value Desk.
            await s.Do("pick ColumnPicker Category");
            await s.Do("type ValueEntry Furniture");
            await s.Do("tap Add");
            await s.Do("type ValueEntry Desk");
            var page = await s.Do("tap Add");
            // Tapping the line after the Desk entry removes that condition. The condition is then
            // added again and removed by long press and Delete.
            page = await s.Do("tap " + (int.Parse(No(page, "entry: Desk")) + 1));
            Assert.DoesNotContain("entry: Desk", page);
            page = await s.Do("tap Add");
            await s.Do("longpress " + No(page, "entry: Desk"));
            Assert.DoesNotContain("entry: Desk", await s.Do("tap Delete"));
            await s.Do("pick SortColumnPicker Price");
            await s.Do("pick SortConditionPicker DESC");
            await s.Do("tap SortAddButton");
            // Tapping a sort item asks whether to remove it, and Delete removes it; SortAddButton
            // then adds Price descending again.
            Assert.Contains("ALERT Remove sort item", await s.Do("tap Price"));
            Assert.DoesNotContain("picker: DESC", await s.Do("answer Delete"));
            await s.Do("tap SortAddButton");

            // OK loads the filtered data: only the three furniture rows, most expensive first,
            // under a label that spells out the condition and the sort. X clears both and all rows
            // return.
            var data = await s.Do("tap OK");
            Assert.Contains("label Category = 'Furniture'; Order by Price DESC", data);
            Assert.Matches(@"cell 1,0 Standing desk[\s\S]*cell 2,0 Office chair[\s\S]*cell 3,0 Bookshelf", data);
            Assert.DoesNotContain("cell 4,0", data);
            data = await s.Do("tap X");
            Assert.DoesNotContain("Category =", data);
            Assert.Contains("cell 2,0 Monitor 27\"", data);
        }

        [Fact]
        public async Task ConditionWithEmptyValueMatchesNothing_CarouselHasNoRecord_WrongTypedValueShowsServerError()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Products");
            await s.Do("tap Filter");
            // Add with nothing picked makes a Name condition with an empty value. It matches no
            // row, so the carousel shows no counter and no Next button.
            Assert.Contains("entry: (empty)", await s.Do("tap Add"));
            var data = await s.Do("tap OK");
            Assert.Contains("label Name = ''", data);
            Assert.DoesNotContain("cell 1,0", data);
            var pager = await s.Do("tap Show as Carousel");
            Assert.DoesNotContain("/ ", pager);
            Assert.DoesNotContain("button Next", pager);
            await s.Do("back");

            await s.Do("tap Filter");
            await s.Do("pick ColumnPicker Quantity");
            await s.Do("pick ConditionPicker >");
            await s.Do("type ValueEntry abc");
            await s.Do("tap Add");
            // A text value for a numeric column reaches the server, and its refusal appears as a
            // loading error alert.
            Assert.Contains("ALERT Error on loading data: Quantity: 'abc' is not a number.", await s.Do("tap OK"));
        }

        [Fact]
        public async Task ListOfSetWithoutCompactFieldsShowsNamesAndValues()
        {
            using var s = new AppSession();
            await s.OpenWorkspace("Northwind Services");
            await s.Do("tap Settings");
            await s.Do("tap Appearance");
            await s.Do("toggle Show list instead of table");
            await s.Do("back");
            var list = await s.Do("tap Contacts by company");
            // Contacts by company has no compact fields, so each card lists column names, each
            // followed by its value, and the key column is left out.
            Assert.Matches(@"row\s+\d+\s+label Name\s+\d+\s+label John Smith\s+\d+\s+label Company\s+\d+\s+label Acme Corp\s+\d+\s+label Phone", list);
            Assert.DoesNotContain("Contact no.", list);
        }
    }
}
