using System.Collections.ObjectModel;

namespace Beltetro.Models
{
    /// <summary>
    /// The side menu's entries in one flat list; the list view groups them by Parent.
    /// </summary>
    public class FlatNavItemCollection : ObservableCollection<BasicNavItem>
    {
    }
}
