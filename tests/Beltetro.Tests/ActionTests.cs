/*
 * Drives the app from the Products grid and checks the actions that rows, columns and headers
 * offer: edit forms that save or cancel, read-only detail and record pages, background runs
 * reported by notification, and opening related data sets, dashboards and web pages. Each test
 * starts its own session through OpenProducts. Saves are checked twice, once on the screen text
 * the device returns and once on the rows the server returns through ServerRows.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Beltetro.Tests
{
    /// <summary>Actions of the seed run from rows, headers and columns: edit, detail, background runs, navigation.</summary>
    public class ActionTests
    {
        /// <summary>
        /// Every test starts here with a new session, so it gets its own server and data folder;
        /// the default workspace is opened and Products tapped, leaving the Products grid on
        /// screen.
        /// </summary>
        static async Task<AppSession> OpenProducts()
        {
            var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Products");
            return s;
        }

        /// <summary>The rows of a data set as the server holds them (signed in as demo).</summary>
        static async Task<string> ServerRows(AppSession s, int set)
        {
            // Reads the server directly, not through the app: it logs in on its own client, takes
            // Token from the JSON reply and sends it as X-Token. The header is added only after
            // the login post, so only the data request carries it. The raw reply text is returned
            // so that tests can search it for a row's fields.
            using var http = new HttpClient();
            var login = await http.PostAsync(s.ServerUrl + "/api/login",
                new StringContent("{\"Username\":\"demo\",\"Password\":\"Demo123\"}", Encoding.UTF8, "application/json"));
            http.DefaultRequestHeaders.Add("X-Token", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["Token"]);
            var rows = await http.PostAsync(s.ServerUrl + $"/api/workspaces/1/datasets/{set}/data", new StringContent("{}", Encoding.UTF8, "application/json"));
            return await rows.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task Edit_FormByTypes_OkSavesAndListShowsChange()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            var form = await s.Do("tap Edit product");
            Assert.Contains("== Edit product [ObririoEditPage]", form);
            Assert.Contains("entry: 1 (disabled)", form);           // hidden key: shown, not editable
            Assert.Contains("button [x]", form);                     // In stock: check box
            Assert.Contains("switch #SwitchIsNull [off]", form);     // Added: date, time and "no value"
            Assert.DoesNotContain("Tap on OK", form);

            // The first command renames the product and the second sets its quantity, as the grid
            // checks after OK show: column 0 of the first row gets the new name and column 2 gets
            // 15.
            await s.Do("type 12 Office chair deluxe");
            await s.Do("type 16 15");
            var list = await s.Do("tap OK");
            Assert.Contains("== Products [SfGridPage]", list);
            Assert.Contains("cell 1,0 Office chair deluxe", list);
            Assert.Contains("cell 1,2 15", list);
            // Set 1 holds the products; the server's row must show the new name beside the
            // unchanged category and the new quantity.
            var rows = await ServerRows(s, 1);
            Assert.Contains("\"Name\":\"Office chair deluxe\",\"Category\":\"Furniture\",\"Quantity\":15", rows);
        }

        [Fact]
        public async Task Edit_CancelReturnsWithoutSaving()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            await s.Do("tap Edit product");
            await s.Do("type 12 Renamed chair");
            // Cancel saves nothing: the grid keeps the old name and the server's rows never
            // contain the typed one.
            var list = await s.Do("tap Cancel");
            Assert.Contains("cell 1,0 Office chair", list);
            Assert.DoesNotContain("Renamed chair", list);
            Assert.DoesNotContain("Renamed chair", await ServerRows(s, 1));
        }

        [Fact]
        public async Task Detail_ReadOnlyForm_RecordPageWithImage_Carousel()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            var form = await s.Do("tap Product details");
            Assert.Contains("== Product details [ObririoEditPage]", form);
            Assert.Contains("entry: Office chair (disabled)", form);
            Assert.Contains("button OK (disabled)", form);
            await s.Do("tap Cancel");

            // Orders of the row's product; from an order, its product read from the server.
            await s.Do("tap Office chair");
            await s.Do("tap Orders of product");
            await s.Do("tap Initech");
            // From an order, its product is fetched and shown on a record page whose image address
            // lies under the server's image path.
            var detail = await s.Do("tap Product of order");
            Assert.Contains("== Product of order [ObririoDetailPage]", detail);
            Assert.Contains("label Office chair", detail);
            Assert.Contains("image " + s.ServerUrl + "/img/", detail);
            await s.Do("back");

            // A header detail action: the records one by one, by the same parameters.
            var carousel = await s.Do("tap Browse");
            Assert.Contains("== Browse orders [DataPagerView]", carousel);
            Assert.Contains("label 1 / 3", carousel);
        }

        [Fact]
        public async Task BackgroundActions_ReportFinishedAndFailedByNotification()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            await s.Do("tap Orders of product");
            await s.Do("tap Acme Corp");
            // Repeat order only asks for confirmation. OK returns to the order grid at once while
            // the action runs in the background, so the test waits before searching the output for
            // the notification.
            var form = await s.Do("tap Repeat order");
            Assert.Contains("label Tap on OK to execute action Repeat order", form);
            Assert.Contains("== Orders of product [SfGridPage]", await s.Do("tap OK"));
            await s.Do("wait 1000");
            Assert.Contains("NOTIFICATION: Action Repeat order finished.", s.Output.ToString());
            // The repeated order adds a row for the product, so Browse now counts four orders
            // instead of three.
            Assert.Contains("label 1 / 4", await s.Do("tap Browse"));

            // Recalculate stock from the Quantity column of a row with a negative quantity.
            await s.Do("back");
            await s.Do("back");
            await s.Do("tap Standing desk");
            await s.Do("tap Edit product");
            // The form accepts -2 and saves it; the refusal comes only from the background action,
            // whose failure notification carries the server's message.
            await s.Do("type 16 -2");
            await s.Do("tap OK");
            form = await s.Do("longpress 42");
            Assert.Contains("label Tap on OK to execute action Recalculate stock", form);
            await s.Do("tap OK");
            await s.Do("wait 1000");
            Assert.Contains("NOTIFICATION: Action Recalculate stock failed.: Quantity must be a number of at least 0 (got '-2').", s.Output.ToString());
        }

        [Fact]
        public async Task OpenDataSetAndDashboard_FromRow_ShowOnlyTheRowsOfItsKey()
        {
            using var s = await OpenProducts();
            await s.Do("tap Standing desk");
            // The row's key limits the opened set. Standing desk's orders hold 2 in their second
            // column, and no order of the first product, whose key is 1, is listed.
            var orders = await s.Do("tap Orders of product");
            Assert.Contains("== Orders of product [SfGridPage]", orders);
            Assert.Contains("cell 1,1 2", orders);
            Assert.DoesNotContain("cell 1,1 1", orders);

            // a header action to another data set opens it without this grid's key
            Assert.Contains("cell 8,0 USB-C hub", await s.Do("tap Products"));
            await s.Do("tap Office chair");
            var dash = await s.Do("tap Product dashboard");
            Assert.Contains("== Product orders [ObririoCustomerDashItemsPage]", dash);
            Assert.Contains("label 3 orders", dash);
            Assert.Contains("label 12 pieces ordered", dash);
        }

        [Fact]
        public async Task OpenUrl_ShowsWebPage_ShareOpensAddress()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            var web = await s.Do("tap Product web page");
            Assert.Contains("== Product web page [WebViewPage]", web);
            Assert.Contains("web https://example.com/products/office-chair", web);
            Assert.Contains("OPEN URL: https://example.com/products/office-chair", await s.Do("tap Share"));
        }

        [Fact]
        public async Task Edit_LetterInNumberIsNotTaken_ServerRefusalIsShownAndPageReturns()
        {
            using var s = await OpenProducts();
            await s.Do("tap Office chair");
            await s.Do("tap Edit product");
            // The entry does not take a letter in a number, so typing 1x leaves the old 12.
            Assert.Contains("entry: 12", await s.Do("type 16 1x"));

            // A value made only of digits passes the entry; the server refuses it as out of range,
            // and the app shows that in an alert.
            await s.Do("type 16 10000000000000000000");
            var refused = await s.Do("tap OK");
            Assert.Contains("ALERT Error on saving data: Quantity: '10000000000000000000' is out of range.", refused);
            // Answering the alert still returns to the grid. Both the grid and the server keep
            // quantity 12, so a refused save changes nothing.
            var list = await s.Do("answer OK");
            Assert.Contains("== Products [SfGridPage]", list);
            Assert.Contains("cell 1,2 12", list);
            Assert.Contains("\"Name\":\"Office chair\",\"Category\":\"Furniture\",\"Quantity\":12", await ServerRows(s, 1));
        }
    }
}
