// Stand-in for the Syncfusion data grid's style (Syncfusion.SfDataGrid.XForms): written from its
// callers (Views/DashItemGridViewCell.xaml.cs overrides the record colours; the app's light and dark
// grid styles derive from it). SfDataGrid asks it for the colours of header and record cells.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor()
        {
            return Color.FromRgb(0xF2, 0xF2, 0xF2);
        }

        public virtual Color GetHeaderForegroundColor()
        {
            return Color.Black;
        }

        public virtual Color GetRecordBackgroundColor()
        {
            return Color.White;
        }

        public virtual Color GetRecordForegroundColor()
        {
            return Color.Black;
        }
    }
}
