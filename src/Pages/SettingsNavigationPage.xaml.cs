/*
 * Page whose XAML bindings resolve against App.ViewModel.CurrentSettings, and which sends
 * App.TrackEvent a name when it appears or disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationSettings : ContentPage
    {
		public NavigationSettings ()
		{
			InitializeComponent ();
			this.BindingContext = App.ViewModel.CurrentSettings;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // GetType() gives the runtime class, so this sends
            // "Application.NavigationSettings.Appearing", or a subclass's own name if derived.
            App.TrackEvent("Application." + this.GetType().Name + ".Appearing");
        }

        protected override void OnDisappearing()
        {
            App.TrackEvent("Application." + this.GetType().Name + ".Disappearing");
            base.OnDisappearing();
        }

    }
}
