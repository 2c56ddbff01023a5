using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Beltetro.Common;
using Beltetro.Models;
using OBRIRIO.Client;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Xunit;

namespace Beltetro.Tests
{
    public class ClientTests
    {
        [Fact]
        public async Task Client_SignInRefusedOrGood_FilteredSortedRows_SavedEditSeenInRows()
        {
            using var s = new AppSession();
            var client = new ERPIORESTClient
            {
                Settings = new ObririoSettings { ServerAddress = s.ServerUrl, Username = "demo", Password = "wrong" }
            };
            await client.LoginAsync();
            Assert.False(client.Connected);
            Assert.Contains("Wrong user name or password", client.Console.Output);

            client.Settings.Password = "Demo123";
            await client.LoginAsync();
            Assert.True(client.Connected);

            var furniture = new XDataTableParameters
            {
                qWhere = new ObservableCollection<EParams> { new EParams { ValName = "Category", Cond = "=", Val = "Furniture" } },
                qOrder = new ObservableCollection<EParams> { new EParams { ValName = "Price", Cond = "DESC" } },
            };
            var rows = await client.GetDatasetData(1, 1, furniture);
            Assert.Equal(new[] { "Standing desk", "Office chair", "Bookshelf" }, rows.Rows.Select(r => (string)r["Name"]));

            // Action 2 "Edit product" updates the row whose key is given.
            var run = await client.SaveAnyData(new aPars
            {
                IDCust = 1,
                IDObject = 2,
                Params = new ObservableCollection<EParams>
                {
                    new EParams { ParName = "ProductID", Val = 7 },
                    new EParams { ParName = "Name", Val = "Oak bookshelf" },
                },
            });
            await client.GetAnyDataAsObject(Guid.Parse(run.Result));
            rows = await client.GetDatasetData(1, 1, furniture);
            Assert.Equal("Oak bookshelf", rows.Rows.Last()["Name"]);
        }

        [Fact]
        public void DataTypesMapToTheirEditControls()
        {
            Assert.Equal(enEditType.cTextBox, XDataTable.DataTypeToEnEdit(enDataType.String));
            Assert.Equal(enEditType.cTextBox, XDataTable.DataTypeToEnEdit(null));
            Assert.Equal(enEditType.cCheckBox, XDataTable.DataTypeToEnEdit(enDataType.Boolean));
            Assert.Equal(enEditType.cDateTime, XDataTable.DataTypeToEnEdit(enDataType.DateTime));
            Assert.Equal(enEditType.cInteger, XDataTable.DataTypeToEnEdit(enDataType.Int64));
            Assert.Equal(enEditType.cDecimal, XDataTable.DataTypeToEnEdit(enDataType.Decimal));
            Assert.Equal(enEditType.cInvis, XDataTable.DataTypeToEnEdit(enDataType.ByteArray));
        }
    }
}
