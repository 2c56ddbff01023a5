// Stand-in for the Syncfusion DataSource that the SfListView stand-in uses: it takes the list's
// ItemsSource, keeps the items that pass Filter (Items), and groups them by the property named in
// the first GroupDescriptor (groups in order of first appearance).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Syncfusion.DataSource.Extensions;

[assembly: InternalsVisibleTo("Syncfusion.SfListView.XForms")]

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private IEnumerable source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>Keeps an item when it returns true; null keeps every item.</summary>
        public Predicate<object> Filter { get; set; }

        /// <summary>The source items that pass Filter, in source order.</summary>
        public IList Items { get; private set; } = new List<object>();

        /// <summary>Items grouped by the first GroupDescriptor; empty when there is none.</summary>
        internal IList<GroupResult> Groups { get; private set; } = new List<GroupResult>();

        /// <summary>Raised after Items and Groups were recomputed.</summary>
        internal event EventHandler Changed;

        internal IEnumerable Source
        {
            get => source;
            set
            {
                source = value;
                Refresh();
            }
        }

        public void RefreshFilter()
        {
            Refresh();
        }

        internal void Refresh()
        {
            var items = source?.Cast<object>().Where(i => Filter == null || Filter(i)).ToList() ?? new List<object>();
            Items = items;
            Groups = GroupDescriptors.Count > 0 ? Group(items, GroupDescriptors[0].PropertyName) : new List<GroupResult>();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private static IList<GroupResult> Group(List<object> items, string propertyName)
        {
            var groups = new List<GroupResult>();
            foreach (var item in items)
            {
                var key = item?.GetType().GetRuntimeProperty(propertyName)?.GetValue(item);
                var group = groups.FirstOrDefault(g => Equals(g.Key, key));
                if (group == null)
                {
                    group = new GroupResult(key);
                    groups.Add(group);
                }
                group.Items.Add(item);
            }
            return groups;
        }
    }

    public class GroupDescriptor
    {
        /// <summary>Name of the item property whose value forms the group key.</summary>
        public string PropertyName { get; set; }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        internal GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }

        public IList Items { get; } = new List<object>();
    }
}
