/*
 * Shows the shared client model, assigned as binding context before the XAML loads.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ObririoClientVariablesPage : ContentPage
	{
		public ObririoClientVariablesPage()
		{
			BindingContext = App.ViewModel.ObririoClient;
			InitializeComponent();
		}
	}
}
