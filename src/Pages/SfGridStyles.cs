using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace Beltetro.Pages
{
    /// <summary>
    /// Grid for the dark theme: light text on dark header and rows.
    /// </summary>
    public class DarkSfGridStyle : DataGridStyle
    {
        public override Color GetHeaderBackgroundColor()
        {
            return Color.FromHex("#383838");
        }

        public override Color GetHeaderForegroundColor()
        {
            return Color.White;
        }

        public override Color GetRecordBackgroundColor()
        {
            return Color.FromHex("#202020");
        }

        public override Color GetRecordForegroundColor()
        {
            return Color.White;
        }
    }

    /// <summary>
    /// Grid rows for the light theme: dark text on a white background (the header keeps its light default).
    /// </summary>
    public class LightSfGridStyle : DataGridStyle
    {
        public override Color GetRecordBackgroundColor()
        {
            return Color.White;
        }

        public override Color GetRecordForegroundColor()
        {
            return Color.Black;
        }
    }
}
