// Stand-in for the server's shared library: the plain data types that the app and the server stand-in exchange.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;

namespace OBRIRIO.WEB.Shared.Models
{
    public class sAction
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public enActionRender ARender { get; set; }
        public enActionType AType { get; set; }
        public enDestType DstType { get; set; }
        public int IDDst { get; set; }
        public string AtColumn { get; set; }
        public string Image { get; set; }
    }

    public class sDash
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int NavLevel { get; set; }
        public ObservableCollection<sDashItem> DashItems { get; set; }
    }

    public class sDashItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int IDSet { get; set; }
        public enTileType TileType { get; set; }
        public string ImageSrc { get; set; }
        public DashItemData ItemData { get; set; }
        public ObservableCollection<sAction> Actions { get; set; }
    }

    /// <summary>The data a dashboard tile shows: two texts, and rows of value pairs for the grid tile.</summary>
    public class DashItemData
    {
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public List<DashItemValue> PValues { get; set; }
    }

    public class DashItemValue
    {
        public object P1Value { get; set; }
        public object P2Value { get; set; }
    }

    /// <summary>A field of a data set.</summary>
    public class sDCol
    {
        public string SysName { get; set; }
        public string PubName { get; set; }
        public string Proto { get; set; }
        public enDataType? DType { get; set; }
        public bool isHidden { get; set; }
        public bool InCompactView { get; set; }
    }

    /// <summary>A where condition, sort field or parameter value.</summary>
    public class EParams
    {
        public string ParName { get; set; }
        public string ValName { get; set; }
        public object Val { get; set; }
        public enDataType? DType { get; set; }
        public string Cond { get; set; }
    }

    /// <summary>A parameter of an edit or detail action.</summary>
    public class DParams : EParams
    {
        public string ParCaption { get; set; }
        public bool ParEdit { get; set; }
        public enEditType EditType { get; set; }
    }

    /// <summary>A request to run an action with its parameters.</summary>
    public class aPars
    {
        public int IDCust { get; set; }
        public int IDObject { get; set; }
        public enRType mType { get; set; }
        public ObservableCollection<EParams> Params { get; set; }
    }

    /// <summary>A row of a data set, its values by field name.</summary>
    public class DataRecord
    {
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

        public object this[string columnName] => Values.TryGetValue(columnName, out var value) ? value : null;
    }

    /// <summary>An RSS feed that the server lists.</summary>
    public class TWRss
    {
        public string Name { get; set; }
        public string rssurl { get; set; }
    }

    public class JSONObririoRssItems
    {
        public List<TWRss> Result { get; set; }
    }
}
