/*
 * Lists stored offline responses and, when one is tapped, opens its response text in an editor
 * page, then clears the list's selection.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.Data;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineItemsPage : ContentPage
    {
        /// <summary>
        /// Bound from XAML through BindingContext = this; assigning a new collection after
        /// construction raises no change notification.
        /// </summary>
        public ObservableCollection<OfflineWebResponse> Items { get; set; }

        public OfflineItemsPage()
        {
            // Result blocks until the database query finishes, so Items is filled before the
            // binding context is set and the XAML is built.
            Items = new ObservableCollection<OfflineWebResponse>(App.Database.GetOfflineResponsesAsync().Result);
            BindingContext = this;
            InitializeComponent();
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            // An item that isn't an OfflineWebResponse gives the editor null text through the
            // as-cast.
            var page = new ContentPage()
            {
                Content = new Editor() { Text = (e.Item as OfflineWebResponse)?.Response, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand }
            };
            // Signed out, this page is on the sign-in screen's own navigation stack.
            await (Common.Commands.NavigationCommand.MainScreenShown ? App.Navigator.NavigateDetailToPage(page, false) : Navigation.PushAsync(page));

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }
    }
}
