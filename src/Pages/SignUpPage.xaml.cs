/*
 * Collects sign-up details into one SignUpData object that the form binds to, filling its country
 * list when the page appears. Submitting sends that object to the client, then shows the outcome
 * in an alert. On success the same object goes to the current settings before the app navigates to
 * settings.
 */
using System;
using FFImageLoading.Forms;
using Beltetro.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.Common.Commands;
using System.Linq;
using Beltetro.Models;
using Beltetro.Common;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        
        /// <summary>
        /// Also the BindingContext, so the form's field edits land directly in this instance.
        /// </summary>
        public SignUpData signupData { get; set; }

        public SignUpPage()
        {
            InitializeComponent();
            signupData = new SignUpData();
            BindingContext = signupData;
            Appearing += SignUpPage_Appearing;
            EmailEntry.Focus();
        }

        /// <summary>
        /// Runs on every appearance, so countries are fetched again each time; without a "US"
        /// entry, SelectedCountry becomes null.
        /// </summary>
        async void SignUpPage_Appearing(object sender, EventArgs e)
        {
            signupData.Countries = await App.ViewModel.ObririoClient.GetCountries();
            signupData.SelectedCountry = signupData.Countries.FirstOrDefault(x => x.Code == "US");
        }

        private async void SignUpButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await App.ViewModel.ObririoClient.SignUp(signupData);
                // Only status 200 counts as success; any other status shows ErrorMessage and
                // Message joined by a space.
                if (result.StatusCode == 200)
                {
                    await DisplayAlert("Sign Up", "Check your email to activate your account and then continue to Sign In.", "OK");
                    App.ViewModel.CurrentSettings.FillInData = signupData;
                    new NavigateToSettingsCommand().Execute(null);
                }
                else
                {
                    await DisplayAlert("Error on Sign Up", result.ErrorMessage+" "+result.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps client or alert failures from escaping the async void
                // handler.
                await DisplayAlert("Error on Sign Up", ex.Message, "OK");
            }
        }

        void LogInButton_Clicked(object sender, EventArgs e)
        {
            new NavigateToSettingsCommand().Execute(null);
        }
    }
}
