/*
 * Sets up the hamburger menu page with its own HamburgerViewModel as binding context. While the
 * page is visible, it listens to the app-wide navigation-context event and limits the menu list to
 * items under the current dashboard. A tap handler switches the master layout between popover and
 * split.
 */
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.ViewModels;
using Beltetro.Models;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainHamburgerPage : ContentPage
    {
        private HamburgerViewModel _vM;
        /// <summary>
        /// Raises change notification so bindings on VM update when a new view model is assigned.
        /// </summary>
        public HamburgerViewModel VM
        {
            get { return _vM; }
            set
            {
                _vM = value;
                OnPropertyChanged("VM");
            }
        }

        public MainHamburgerPage()
        {
            InitializeComponent();
            VM = new HamburgerViewModel();
            BindingContext = VM;
        }

        #region Logo_Methods
        private void ViewModel_OnNavigationContextChanged()
        {
            // The old filter is kept so the list refreshes only when the filter changed, or when
            // filtering stays on, because the dashboard may have changed.
            var previousFilter = MenuItemsListView.DataSource.Filter;
            if (App.ViewModel.CurrentSettings.NavigationMasterFilterEnabled)
            {
                MenuItemsListView.DataSource.Filter = DataSourceFilterMenu;
            }
            else
            {
                MenuItemsListView.DataSource.Filter = null;
            }

            if (previousFilter != MenuItemsListView.DataSource.Filter || App.ViewModel.CurrentSettings.NavigationMasterFilterEnabled)
            {
                MenuItemsListView.DataSource.RefreshFilter();
            }
        }

        private bool DataSourceFilterMenu(object obj)
        {
            if (obj is BasicNavItem)
            {
                BasicNavItem item = obj as BasicNavItem;

                // A missing parent or workspace context gives null, so such an item is shown only
                // if the dashboard id is also null.
                return item?.Parent?.Id == App.ViewModel.WorkspaceContext?.DashboardID;
            }
            return true;
        }
        #endregion

        private void PinMasterMenuImage_Tapped(object sender, EventArgs e)
        {
            // Any mode other than popover switches to popover and opens the menu; popover switches
            // to split.
            if (App.MasterDetailPage.MasterBehavior != MasterBehavior.Popover)
            {
                App.MasterDetailPage.MasterBehavior = MasterBehavior.Popover;
                App.MasterDetailPage.IsPresented = true;
            }
            else
            {
                App.MasterDetailPage.MasterBehavior = MasterBehavior.Split;
            }

            App.MasterDetailPage.UpdateMasterBehavior();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.ViewModel.OnNavigationContextChanged += ViewModel_OnNavigationContextChanged;
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing here pairs with OnAppearing, so the handler runs only while the page
            // is shown.
            App.ViewModel.OnNavigationContextChanged -= ViewModel_OnNavigationContextChanged;
            base.OnDisappearing();
        }
    }
}
