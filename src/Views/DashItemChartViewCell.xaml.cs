/*
 * Code-behind for a dashboard chart tile cell whose layout comes entirely from compiled XAML.
 */
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashItemChartViewCell : Xamarin.Forms.ViewCell
    {
        public DashItemChartViewCell()
        {
            InitializeComponent();
        }
    }
}
