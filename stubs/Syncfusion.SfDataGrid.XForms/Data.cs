// Stand-in for the data layer of the Syncfusion grid (Syncfusion.Data): written from its callers
// (Common/QueryableViewExt.cs, Pages/SfGridPage.xaml.cs). It reads item values by property path,
// including the indexer form "Values[Name]" / "[Name]" that the app's grid columns use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Syncfusion.Data
{
    /// <summary>The operation a value getter is asked for.</summary>
    public enum DataOperation
    {
        Default,
        Sorting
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

        IEnumerable SourceCollection { get; }

        /// <summary>The items in display order (sorted by the grid's sort descriptions).</summary>
        IReadOnlyList<object> Records { get; }
    }

    /// <summary>
    /// Reads a value from an item by a property path by reflection. A path is a dot-separated list of
    /// segments; each segment is a property name, optionally followed by indexes in brackets
    /// ("Values[Price]"), or indexes alone ("[Price]") applied to the current object.
    /// </summary>
    public class ItemPropertiesProvider
    {
        public object GetValue(object record, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || propertyName == ".")
            {
                return record;
            }

            object current = record;
            foreach (var segment in SplitPath(propertyName))
            {
                if (current == null)
                {
                    return null;
                }

                var bracket = segment.IndexOf('[');
                var name = bracket < 0 ? segment : segment.Substring(0, bracket);
                if (name.Length > 0)
                {
                    current = ReadProperty(current, name);
                }

                while (bracket >= 0 && current != null)
                {
                    var close = segment.IndexOf(']', bracket);
                    if (close < 0)
                    {
                        return null;
                    }
                    current = ReadIndex(current, segment.Substring(bracket + 1, close - bracket - 1));
                    bracket = segment.IndexOf('[', close);
                }
            }
            return current;
        }

        private static IEnumerable<string> SplitPath(string path)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '.' && depth == 0)
                {
                    if (i > start) yield return path.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            if (start < path.Length) yield return path.Substring(start).Trim();
        }

        private static object ReadProperty(object target, string name)
        {
            var property = target.GetType().GetRuntimeProperty(name);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(target);
            }
            // Dictionary-shaped items (e.g. expando rows) expose their fields as keys.
            if (target is IDictionary<string, object> fields)
            {
                return fields.TryGetValue(name, out var value) ? value : null;
            }
            return null;
        }

        private static object ReadIndex(object target, string key)
        {
            if (target is IDictionary dictionary)
            {
                return dictionary.Contains(key) ? dictionary[key] : null;
            }
            if (target is IDictionary<string, object> fields)
            {
                return fields.TryGetValue(key, out var value) ? value : null;
            }

            var isNumber = int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var position);
            if (isNumber && target is IList list)
            {
                return position >= 0 && position < list.Count ? list[position] : null;
            }

            foreach (var property in target.GetType().GetRuntimeProperties())
            {
                var parameters = property.GetIndexParameters();
                if (parameters.Length != 1 || property.GetMethod == null)
                {
                    continue;
                }
                if (parameters[0].ParameterType == typeof(string))
                {
                    return property.GetValue(target, new object[] { key });
                }
                if (parameters[0].ParameterType == typeof(int) && isNumber)
                {
                    return property.GetValue(target, new object[] { position });
                }
            }
            return null;
        }
    }
}
