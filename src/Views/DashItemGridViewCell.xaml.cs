/*
 * Code-behind for the data grid tile cell, built from compiled XAML, plus a grid style that draws
 * every record with a transparent background and black text.
 */
using OBRIRIO.WEB.Shared.Models;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashItemGridViewCell : ViewCell
    {
        public DashItemGridViewCell()
        {
            InitializeComponent();
        }
    }

    public class DashGridStyle : DataGridStyle
    {
        public override Color GetRecordBackgroundColor()
        {
            return Color.Transparent;
        }

        public override Color GetRecordForegroundColor()
        {
            return Color.Black;
        }
    }
}
