/*
 * A list cell whose layout comes only from its build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashItemTextViewCell : ViewCell
    {
        public DashItemTextViewCell()
        {
            // Without this call the cell's views are never created.
            InitializeComponent();
        }
    }
}
