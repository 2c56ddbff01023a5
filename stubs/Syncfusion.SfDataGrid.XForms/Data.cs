// Stand-in for the data layer of the Syncfusion grid (Syncfusion.Data): written from its callers
// (Common/QueryableViewExt.cs, Pages/SfGridPage.xaml.cs). It reads item values by property name,
// including the form "Values[Name]" that the app's grid columns use.
using System.Collections;
using System.Reflection;

namespace Syncfusion.Data
{
    /// <summary>The operation a value getter is asked for.</summary>
    public enum DataOperation
    {
        Default
    }

    /// <summary>How a value getter reads the item.</summary>
    public enum DataReflectionMode
    {
        Default
    }

    /// <summary>Whether the view re-shapes (re-sorts) its records when an item's property changes.</summary>
    public enum LiveDataUpdateMode
    {
        Default,
        AllowDataShaping
    }

    /// <summary>The grid's view over its items source.</summary>
    public interface ICollectionViewAdv
    {
        LiveDataUpdateMode LiveDataUpdateMode { get; set; }
    }

    /// <summary>
    /// Reads a value from an item by reflection: a property ("Price"), or a key of a dictionary
    /// property ("Values[Price]"), the form the app's grid columns use.
    /// </summary>
    public class ItemPropertiesProvider
    {
        public object GetValue(object record, string propertyName)
        {
            var bracket = propertyName.IndexOf('[');
            var name = bracket < 0 ? propertyName : propertyName.Substring(0, bracket);
            var value = record?.GetType().GetRuntimeProperty(name)?.GetValue(record);
            if (bracket < 0)
            {
                return value;
            }
            var key = propertyName.Substring(bracket + 1, propertyName.LastIndexOf(']') - bracket - 1);
            return value is IDictionary dictionary && dictionary.Contains(key) ? dictionary[key] : null;
        }
    }
}
