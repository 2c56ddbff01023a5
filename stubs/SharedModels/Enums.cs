// Stand-in for the server's shared library: the enums that the app and the server stand-in exchange.
namespace OBRIRIO.TCP.Shared.Enums
{
    public enum enDataType { String, Boolean, Byte, Int16, Int32, Int64, Decimal, Float, Double, Int, DateTime, ByteArray }

    public enum enRType { m_dset, m_json_utf8 }
}

namespace OBRIRIO.WEB.Shared.Enums
{
    public enum enActionRender { InHeader, InRow }

    public enum enActionType { navigateTo, edit, detail, DataRepeater, Automatization }

    public enum enDestType { dset, dash, url, rss }

    public enum enEditType { cNone, cAuto, cTextBox, cCheckBox, cDateTime, cDate, cInteger, cDecimal, cInvis, cHideAll }

    public enum enTileType { text, databox, graphbox, datagrid, Other }
}
