/*
 * Declares a GridViewModel subtype whose toolbar override only calls the base, so it builds the
 * same toolbar.
 */
using Beltetro.Common;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;

namespace Beltetro.ViewModels
{
    class ListGridViewModel : GridViewModel
    {
        public ListGridViewModel() : base()
        {
        }
        protected override void DoCreateToolbarItems(ToolbarItemCollection toolItems)
        {
            base.DoCreateToolbarItems(toolItems);
        }
    }
}
