/*
 * Binds the page to the shared App.ViewModel while visible, reloads its organizations on each
 * appearance, and unbinds when it disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.Models;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkspaceSelectorPage : ContentPage
    {
        public WorkspaceSelectorPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            BindingContext = App.ViewModel;
            
            base.OnAppearing();            
            await App.ViewModel.ReloadOrganizations();
        }

        protected override void OnDisappearing()
        {
            // Clearing the context drops this page's bindings to the shared view model while
            // hidden.
            BindingContext = null;

            base.OnDisappearing();
        }
    }
}
