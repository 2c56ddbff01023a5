/*
 * Builds the side menu from the active workspace: its logo, its name and a flat list of navigation
 * items made from its dashboards. The constructor subscribes to App.ViewModel's organization
 * change and PropertyChanged events and rebuilds the menu when they fire; the finalizer removes
 * these handlers. Taps go through NavigateToItemCommand, and a tapped group header passes its
 * group key. ReloadMasterMenu builds a new collection and assigns it before the old items are
 * detached and disposed.
 */
using Beltetro.Common;
using Beltetro.Interfaces;
using Beltetro.Models;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Beltetro.ViewModels
{
    public class HamburgerViewModel : ModelBase
    {
        #region Constructors
        public HamburgerViewModel()
        {
            MenuTappedCommand = new Command<object>(MenuItemsListViewItemTapped);
            ChangeWorkspaceCommand = new Common.Commands.OpenWorkspaceSelectorCommand();
            MenuItems = new FlatNavItemCollection();
            App.ViewModel.OnActiveOrganizationChanged += ViewModel_OnCustomerChanged;
            App.ViewModel.PropertyChanged += ViewModelChanged;
        }
        ~HamburgerViewModel()
        {
            App.ViewModel.OnActiveOrganizationChanged -= ViewModel_OnCustomerChanged;
            App.ViewModel.PropertyChanged -= ViewModelChanged;
        }
        #endregion

        #region Private Methods
        private void MenuItemsListViewItemTapped(object param)
        {
            Syncfusion.ListView.XForms.ItemTappedEventArgs tapargs = param as Syncfusion.ListView.XForms.ItemTappedEventArgs;
            // A tapped group header navigates by its group key; any other tapped item is passed as
            // it is.
            if (tapargs.ItemData is GroupResult g)
                (new Common.Commands.NavigateToItemCommand { }).Execute(g.Key);
            else
                (new Common.Commands.NavigateToItemCommand { }).Execute(tapargs.ItemData);
        }

        private void ActiveOrganization_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Dashboards") ReloadMasterMenu();
        }

        /// <summary>
        /// Only a change of WorkspaceContext rebuilds the menu.
        /// </summary>
        private void ViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WorkspaceContext") ReloadMasterMenu();
        }
        private void ViewModel_OnCustomerChanged()
        {
            ReloadMasterMenu();
        }
        #endregion

        #region Public Methods
        public void ReloadMasterMenu()
        {

            // With no active workspace, the logo is cleared and a prompt to select one is shown
            // instead of a name.
            ObririoWorkspace AC = App.ViewModel.ActiveWorkspace;
            // Just refresh Aktiv Customer
            if (AC != null)
            {
                LogoImg = AC.ImageSrc;
                ActiveCustomerName = AC.Name;
            }
            else
            {
                LogoImg = null;
                ActiveCustomerName = "Select workspace!";
            }

            // Refresh Menu Items
            var menuItemList = new FlatNavItemCollection();


            // Dashboards above level 1 are included only when NavigationMasterFilterEnabled is on.
            // For example, a NavLevel 2 dashboard is skipped while the setting is off.
            if (AC != null && AC.Dashboards != null)
            {
                var haveSublevel = App.ViewModel.CurrentSettings.NavigationMasterFilterEnabled;
                foreach (var f in AC.Dashboards.Where(x=>x.NavLevel <=1 || haveSublevel))
                {
                 
                    // The dashboard item itself is never added to the list. It serves only as the
                    // Parent of its dash items, so the list stays flat and is grouped by parent.
                    var lvl1Item = new BasicNavItem { Id = f.ID, Title = f.Name };

                    var clone = f.CloneJson();
                    if (clone.DashItems != null)
                    foreach (var ff in clone.DashItems)
                    {
                        menuItemList.Add(new BasicNavItem { Title = ff.Name, Id = ff.ID, Parent = lvl1Item });
                    }
                }
            }
            // The new list is assigned first so bindings move to it. Then each old item loses its
            // parent and is disposed, and the old list is cleared.
            var oldmenu = MenuItems;
            MenuItems = menuItemList;
            if (oldmenu != null)
            {
                foreach (var del in oldmenu)
                {
                    del.Parent = null;
                    del.Dispose();
                }
                oldmenu.Clear();
                oldmenu = null;
            }
        }
        #endregion

        #region Binding Objects

        public FlatNavItemCollection MenuItems { get => _menuItems; set => SetProperty(ref _menuItems, value); }
        private FlatNavItemCollection _menuItems;

        /// <summary>
        /// Looked up on every read; the null-conditional gives null when no IApplicationVersion
        /// implementation is registered.
        /// </summary>
        public string ApplicationVersion { get => DependencyService.Get<IApplicationVersion>()?.GetVersionAsString(); }

        public string _ActiveCustomerName;
        public string ActiveCustomerName
        {
            get => _ActiveCustomerName;
            set => SetProperty(ref _ActiveCustomerName, value);
        }

        private ImageSource _LogoImg;
        public ImageSource LogoImg
        {
            get => _LogoImg;
            set => SetProperty(ref _LogoImg, value);
        }


        private Command<object> _MenuTappedCommand;
        public Command<object> MenuTappedCommand
        {
            get => _MenuTappedCommand;
            set => SetProperty(ref _MenuTappedCommand, value);
        }

        private ICommand _ChangeWorkspaceCommand;
        public ICommand ChangeWorkspaceCommand
        {
            get => _ChangeWorkspaceCommand;
            set => SetProperty(ref _ChangeWorkspaceCommand, value);
        }

        private Command _refreshCommand;
        public Command RefreshCommand
        {
            get => _refreshCommand;
            set => SetProperty(ref _refreshCommand, value);
        }

        private bool _Pinned;
        public bool Pinned
        {
            get => _Pinned;
            set => SetProperty(ref _Pinned, value);
        }
        #endregion
    }
}
