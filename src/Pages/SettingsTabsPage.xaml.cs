/*
 * Adds a home toolbar item when constructed, reports appear and disappear events, and saves the
 * current settings whenever the tabbed settings page disappears.
 */
using System;
using Beltetro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.Common;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsTabsPage : TabbedPage
    {
        public SettingsTabsPage()
        {
            InitializeComponent();

            ActionExecutor.CreateToolbarHomeItem(this);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.TrackEvent("Application." + GetType().Name + ".Appearing");
        }

        protected override async void OnDisappearing()
        {
            App.TrackEvent("Application." + GetType().Name + ".Disappearing");

            base.OnDisappearing();

            // Since the override is async void, callers do not wait for this save.
            await App.ViewModel.CurrentSettings.SaveToAppProp();
        }

    }
}
