/*
 * Debug screen bound to the app's shared client model. It offers a theme toggle when a platform
 * theme service is registered, deletes stored offline responses, opens offline-item and variable
 * pages, shows a test popup, and throws a deliberate exception.
 */
using System;
using Beltetro.Interfaces;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ObririoClientDebugPage : ContentPage
	{
		IThemeChanger ThemeChanger { get; set; }
		public ObririoClientDebugPage()
		{
			BindingContext = App.ViewModel.ObririoClient;
			ThemeChanger = DependencyService.Get<IThemeChanger>();
			InitializeComponent();
			// The button is hidden when no platform implementation of the theme service is
			// registered, so the handler's null check rarely matters.
			SwitchThemeButton.IsVisible = ThemeChanger != null;
		}

		private void SwitchThemeButton_Clicked(object sender, EventArgs e)
		{
			if (ThemeChanger != null)
			{
				// Any theme name other than "light", including null, switches to the light theme.
				if (ThemeChanger.GetThemeName() == "light")
				{
					ThemeChanger.SetDarkTheme();
				}
				else
				{
					ThemeChanger.SetLightTheme();
				}
			}
		}
		private async void DeleteOfflineData_Clicked(object sender, EventArgs e)
		{
			await App.Database.DeleteOfflineResponses();
		}

		private async void CrashTestButton_Clicked(object sender, EventArgs e)
		{
			XParams xParams = new XParams { ParName = "dt", ValName = "DT", Val = typeof(DateTime).ToString() };
			string s = Newtonsoft.Json.JsonConvert.SerializeObject(xParams);
			XParams xP = JsonConvert.DeserializeObject<XParams>(s);
			if (xP.Val is DateTime)
			{
				await DisplayAlert("tadaaa", ((DateTime)xP.Val).ToString(), "OK");
			}
			// Integer division by zero throws DivideByZeroException; in an async void handler it
			// reaches the synchronization context rather than a caller.
			int n = 0;
			int res = (564 / n);
		}

		private async void PopupTestButton_OnClicked(object sender, EventArgs e)
		{
			var testPopup = new ActionsPopupPage();
			await PopupNavigation.Instance.PushAsync(testPopup);
		}

		private async void OfflineItemsButton_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new OfflineItemsPage());
		}

		private async void VariablesButton_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ObririoClientVariablesPage());
		}
	}

	public class XParams
	{
		public string ParName { get; set; }
		public string ValName { get; set; }
		public object Val { get; set; }

	}
}
