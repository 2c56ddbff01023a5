/*
 * Checks how XDataTable.DataTypeToEnEdit picks an edit control from a column's data type: strings
 * and a null type both give a text box, Boolean a check box, DateTime a date control, Int64 and
 * Decimal number controls, and a byte array an invisible field.
 */
using Beltetro.Common;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using Xunit;

namespace Beltetro.Tests
{
    public class ClientTests
    {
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
