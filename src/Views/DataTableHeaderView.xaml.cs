/*
 * Code-behind for a Xamarin.Forms view whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataTableHeaderView : ContentView
    {
        public DataTableHeaderView()
        {
            // Builds the child elements declared in XAML.
            InitializeComponent();
        }
    }
}
