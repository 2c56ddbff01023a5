// Stand-in for the Syncfusion data grid's view over its items source (Syncfusion.SfDataGrid.XForms):
// written from its callers (Common/QueryableViewExt.cs derives from it and overrides GetExpressionFunc;
// Pages/SfGridPage.xaml.cs sets LiveDataUpdateMode). It gives the grid its records in the order of the
// grid's sort descriptions and the value getters the cells and the sorting read through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Syncfusion.Data;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Shows the source as records sorted by the grid's SortColumnDescriptions, recomputed on every
    /// read of Records, with each further description adding a ThenBy key. Values come from
    /// GetValueGetter, which caches one getter per property path: the compiled GetExpressionFunc
    /// lambda, or the ItemPropertiesProvider lookup when that lambda is null. ValueComparer puts
    /// nulls first and compares mixed numeric types as double. A source collection change, or any
    /// item PropertyChanged under AllowDataShaping, raises a Reset. WatchItems re-subscribes the
    /// items on each source change and mode set, and Detach drops every subscription.
    /// </summary>
    public class GridQueryableCollectionViewWrapper : ICollectionViewAdv, INotifyCollectionChanged
    {
        private readonly SfDataGrid _grid;
        private readonly ItemPropertiesProvider _propertiesProvider = new ItemPropertiesProvider();
        private readonly Dictionary<string, Func<string, object, object>> _getters = new Dictionary<string, Func<string, object, object>>();
        private readonly List<INotifyPropertyChanged> _watchedItems = new List<INotifyPropertyChanged>();
        private LiveDataUpdateMode _liveDataUpdateMode;
        private bool _attached = true;

        public GridQueryableCollectionViewWrapper(IEnumerable source, SfDataGrid grid)
        {
            SourceCollection = source;
            _grid = grid;
            if (source is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += Source_CollectionChanged;
            }
        }

        /// <summary>Raised (Reset) when the records change: the source changed, or an item changed while data shaping.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable SourceCollection { get; }

        /// <summary>With AllowDataShaping, a property change of an item re-sorts the records.</summary>
        public LiveDataUpdateMode LiveDataUpdateMode
        {
            get => _liveDataUpdateMode;
            set
            {
                _liveDataUpdateMode = value;
                WatchItems();
            }
        }

        public IReadOnlyList<object> Records
        {
            get
            {
                var items = SourceCollection?.Cast<object>().ToList() ?? new List<object>();
                var sorting = _grid?.SortColumnDescriptions;
                if (sorting == null || sorting.Count == 0)
                {
                    return items;
                }

                IOrderedEnumerable<object> ordered = null;
                foreach (var description in sorting)
                {
                    var getter = GetValueGetter(description.ColumnName);
                    var name = description.ColumnName;
                    Func<object, object> key = item => getter(name, item);
                    var descending = description.SortDirection == ListSortDirection.Descending;
                    if (ordered == null)
                        ordered = descending ? items.OrderByDescending(key, ValueComparer.Instance) : items.OrderBy(key, ValueComparer.Instance);
                    else
                        ordered = descending ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
                }
                return ordered.ToList();
            }
        }

        /// <summary>
        /// A getter (property name, record) -> value for a property of the source's item type;
        /// null when it cannot build one (no such property, e.g. "Values[Name]", or an item type
        /// that is not known from the source).
        /// </summary>
        public virtual Expression<Func<string, object, object>> GetExpressionFunc(string propertyName, DataOperation operation = DataOperation.Default, DataReflectionMode reflectionMode = DataReflectionMode.Default)
        {
            var itemType = GetItemType();
            var property = itemType?.GetRuntimeProperty(propertyName);
            if (property == null || property.GetMethod == null || property.GetIndexParameters().Length > 0)
            {
                return null;
            }

            var nameParameter = Expression.Parameter(typeof(string), "propertyName");
            var recordParameter = Expression.Parameter(typeof(object), "record");
            var body = Expression.Convert(Expression.Property(Expression.Convert(recordParameter, itemType), property), typeof(object));
            return Expression.Lambda<Func<string, object, object>>(body, nameParameter, recordParameter);
        }

        public ItemPropertiesProvider GetPropertyAccessProvider()
        {
            return _propertiesProvider;
        }

        /// <summary>The compiled getter of a property path: GetExpressionFunc's, else the properties provider.</summary>
        internal Func<string, object, object> GetValueGetter(string propertyName)
        {
            if (!_getters.TryGetValue(propertyName, out var getter))
            {
                getter = GetExpressionFunc(propertyName)?.Compile()
                    ?? ((name, record) => _propertiesProvider.GetValue(record, name));
                _getters[propertyName] = getter;
            }
            return getter;
        }

        /// <summary>Stops following the source once the grid shows another one.</summary>
        internal void Detach()
        {
            _attached = false;
            if (SourceCollection is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged -= Source_CollectionChanged;
            }
            WatchItems();
        }

        private Type GetItemType()
        {
            var enumerable = SourceCollection?.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var itemType = enumerable?.GetGenericArguments()[0];
            return itemType == typeof(object) ? null : itemType;
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchItems();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void WatchItems()
        {
            foreach (var watched in _watchedItems)
            {
                watched.PropertyChanged -= Item_PropertyChanged;
            }
            _watchedItems.Clear();

            if (!_attached || _liveDataUpdateMode != LiveDataUpdateMode.AllowDataShaping || SourceCollection == null)
            {
                return;
            }
            foreach (var observable in SourceCollection.OfType<INotifyPropertyChanged>())
            {
                observable.PropertyChanged += Item_PropertyChanged;
                _watchedItems.Add(observable);
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Orders cell values: nulls first, numbers by value, same-typed comparables, else text.</summary>
        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }
                if (IsNumber(x) && IsNumber(y))
                {
                    return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
                }
                if (x.GetType() == y.GetType() && x is IComparable comparable)
                {
                    return comparable.CompareTo(y);
                }
                return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }

            private static bool IsNumber(object value)
            {
                switch (Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.Byte:
                    case TypeCode.SByte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
