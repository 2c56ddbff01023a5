using System;
using Beltetro.Common;

namespace Beltetro.Models
{
    /// <summary>
    /// An entry of the side menu: a dashboard (no Parent) or a dashboard item whose Parent is its
    /// dashboard's entry. Id is the dashboard's or the item's ID.
    /// </summary>
    public class BasicNavItem : ModelBase, IDisposable
    {
        private int? _id;
        private string _title;
        private BasicNavItem _parent;

        public int? Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public BasicNavItem Parent
        {
            get => _parent;
            set => SetProperty(ref _parent, value);
        }

        /// <summary>
        /// Releases the link to the parent entry, so an old menu does not keep the next one alive.
        /// </summary>
        public void Dispose()
        {
            _parent = null;
        }
    }
}
