using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Beltetro.Common
{
    /// <summary>
    /// The toolbar items a view model offers; pages mirror them into their own toolbar.
    /// </summary>
    public class ToolbarItemCollection : ObservableCollection<ToolbarItem>
    {
    }
}
