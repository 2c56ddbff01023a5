/*
 * Code-behind for a settings page that signs in, signs out and manages saved login profiles
 * (server, username, password) kept in the app database. The page binds to
 * App.ViewModel.CurrentSettings, which it shares with the view model's client and with sign-in.
 * Saving, deleting and choosing a profile go through the database and the entry fields, and the
 * picker is reloaded after each change. Login hands those settings to the client, then persists
 * them, reloads organizations and moves to the workspace selector.
 */
using System;
using System.Threading.Tasks;
using Beltetro.Data;
using Beltetro.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    /// <summary>
    /// Page to sign in. Hidden after signing in successfuly.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Ctr
        /// </summary>
        public SettingsPage()
        {
            App.TrackEvent("Application.Settings.Start");
            BindingContext = App.ViewModel.CurrentSettings;
            InitializeComponent();
            // This runs after InitializeComponent because it reads and writes the named entries
            // and the picker. Wait blocks the constructor until the picker is filled.
            Task.Run(async () =>
            {
                // Fill in form if fill-in data is given
                if (App.ViewModel.CurrentSettings.FillInData != null)
                {
                    // Whatever the entries hold at this moment is saved as a profile before the
                    // fill-in email and password overwrite them.
                    try
                    {
                        await SaveLoginToTemplate();
                        UsernameEntry.Text = App.ViewModel.CurrentSettings.FillInData.Email;
                        PasswordEntry.Text = App.ViewModel.CurrentSettings.FillInData.Password;
                    }
                    finally
                    {
                        // The finally block clears FillInData even if saving throws, so the same
                        // fill-in data is applied at most once.
                        App.ViewModel.CurrentSettings.FillInData = null;
                    }
                }

                // Fill picker
                await ReloadLoginsPicker();
            }).Wait();

        }

        /// <summary>
        /// Replaces the picker's list with a fresh query result; save, delete and the constructor
        /// call this so the picker matches the database.
        /// </summary>
        private async Task ReloadLoginsPicker()
        {
            SavedLoginsPicker.ItemsSource = await App.Database.GetObririoLoginsAsync();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With no IApplicationVersion registered, the ?. yields null and the label shows only
            // the prefix, because concatenating null adds nothing.
            VersionLabel.Text = "Client app version: " + DependencyService.Get<IApplicationVersion>()?.GetVersionAsString();
        }

        private async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            await SignIn();
        }

        /// <summary>
        /// Signs in
        /// </summary>
        public static async Task SignIn()
        {
            // Navigation happens only when the client reports Connected afterwards; otherwise the
            // page stays and no message is shown.
            await App.ViewModel.SaveSettingsAndReload();
            if (App.ViewModel.ObririoClient.Connected)
            {
                await App.Navigator.NavigateDetailToPage(new WorkspaceSelectorPage(), false);
            }
        }

        // Logins to OBRIRIO
        private async void Login()
        {
            // The client takes the page's current settings before logging in, so LoginAsync uses
            // whatever the form has bound into them.
            var erpc = App.ViewModel.ObririoClient;
            erpc.Settings = App.ViewModel.CurrentSettings;
            LoginStatusLabel.Text = "";
            try
            {
                // We do not know new credentials, so we would attempt to login online
                erpc.IsOffline = false;

                // Try to login
                await erpc.LoginAsync();
            }
            catch (Exception e)
            {
                await DisplayAlert("Error on login", e.Message, "OK");
                // On an exception the status label stays empty and nothing is saved.
                return;
            }

            // Check if login succeeded
            if (!erpc.Connected)
            {
                // We notify error with a delay
                await NotifyMessage(erpc);
                // On a failed connection the method returns before SaveToAppProp, so settings are
                // persisted only after a successful login.
                return;
            }

            // If login succeeded, we save data to app properties
            await App.ViewModel.CurrentSettings.SaveToAppProp();

            LoginStatusLabel.Text = "Connected";
            LoginStatusLabel.TextColor = Color.Blue;

            // Load environment
            try
            {
                await App.ViewModel.ReloadOrganizations();
            }
            catch (Exception e)
            {
                await DisplayAlert("Error on loading Workspaces", e.Message, "OK");
                return;
            }

            // Check current parent, if it's a tabbed page, we navigate to another page,
            // otherwise we navigate to detail view view
            if (Parent is TabbedPage tabbedPage)
            {
                // Finds the first WorkspaceSelectorPage among the tabs; if there is none, the
                // current tab stays selected.
                Page p = null;
                foreach (var child in tabbedPage.Children)
                {
                    if (child is WorkspaceSelectorPage)
                    {
                        p = child;
                        break;
                    }
                }

                if (p != null)
                {
                    // The selector is bound to the view model whose organizations were just
                    // reloaded.
                    p.BindingContext = App.ViewModel;
                    tabbedPage.CurrentPage = p;
                }
            }
            else
            {
                // Navigate to workspace selector page
                await App.Navigator.NavigateDetailToPage(new WorkspaceSelectorPage(), false);
            }
        }

        /// <summary>
        /// Notifies login failure
        /// </summary>
        private async Task NotifyMessage(OBRIRIO.Client.ERPIORESTClient erpc)
        {
            // Awaits a one-millisecond delay before writing the failure text and turning the label
            // red.
            await Task.Delay(1);
            LoginStatusLabel.Text = "Unable to connect. " +erpc.Console.Output.Last(1024);
            LoginStatusLabel.TextColor = Color.Red;
        }

        private void LoginButtonCLicked(object sender, EventArgs e)
        {
            // Login is async void and is not awaited, so the event is tracked as soon as login
            // starts, before it finishes.
            Login();
            App.TrackEvent("Application.Settings.Login");
        }

        private void CustomerPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void SavedLoginsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If nothing is selected or the item is not an ObririoLogin, the entries are left
            // unchanged.
            if (SavedLoginsPicker.SelectedItem is ObririoLogin login)
            {
                ServerAddressEntry.Text = login.Server;
                UsernameEntry.Text = login.Username;
                PasswordEntry.Text = login.Password;
            }
        }

        private async void SaveLoginButton_Clicked(object sender, EventArgs e)
        {
            await SaveLoginToTemplate();
        }

        private async Task SaveLoginToTemplate()
        {
            // The profile is built from the entries' current text, which may be null when a field
            // was never filled.
            var login = new ObririoLogin
            {
                Server = ServerAddressEntry.Text,
                Username = UsernameEntry.Text,
                Password = PasswordEntry.Text
            };

            await App.Database.SaveObririoLogin(login);
            await ReloadLoginsPicker();

            App.TrackEvent("Application.Settings.SaveProfile");
        }

        private async void DeleteLoginButton_Clicked(object sender, EventArgs e)
        {
            if (SavedLoginsPicker.SelectedItem is ObririoLogin selectedItem)
            {
                bool answer = await DisplayAlert("Delete", $"Delete selected profile: '{selectedItem.DisplayName}'", "Delete", "Cancel");
                // DisplayAlert returns true only when "Delete" is chosen.
                if (answer)
                {
                    await App.Database.DeleteObririoLogin(SavedLoginsPicker.SelectedItem as ObririoLogin);
                    await ReloadLoginsPicker();
                }
            }

            // The event is tracked even when nothing was selected or the user cancelled.
            App.TrackEvent("Application.Settings.DeleteProfile");
        }

        private async void LogoutButtonClicked(object sender, EventArgs e)
        {
            // If detail side is displaying other view page, we pop to root
            if (Parent is NavigationPage)
            {
                // A pushed page is popped back to the root before logging out.
                await Navigation.PopToRootAsync();
            }

            await App.ViewModel.Logout();
            // The label changes only after Logout completes; if Logout throws, it is not updated.
            LoginStatusLabel.Text = "Disconnected";
            LoginStatusLabel.TextColor = Color.Red;
        }
    }
}
