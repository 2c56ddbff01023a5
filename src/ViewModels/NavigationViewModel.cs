/*
 * Drives navigation between dashboards and their items: it builds the toolbar, shows or hides the
 * dashboard and item strips from app settings, and opens a dashboard or item by cloning itself and
 * handing the clone to App.Navigator. Taps and swipes from the view arrive through the commands
 * created in the constructor. CloneNavVM copies the workspace and dashboards through JSON, then
 * DoCloneNavVM points the selections at the matching objects in those copies by ID. Strip
 * visibility is recomputed whenever ItemsAllowed, Dashboards or SelectedDashboard changes.
 */
using Beltetro.Common.Commands;
using OBRIRIO.WEB.Shared.Models;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using System.ComponentModel;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Windows.Input;
using Beltetro.Common;
using Beltetro.Common.Converters;
using Beltetro.Models;
using Xamarin.Forms;

namespace Beltetro.ViewModels
{
    [Serializable]
    public class NavigationViewModel : WorkspaceContextModel
    {
        private bool _dashboardsVisible;
        private bool _dashboardItemsVisible;
        private ToolbarItemCollection _toolbarItems;
        private string _title;
        XDataTable sourceDataTable;
        private ICommand _dashboardSwipeCommand;

        public ICommand OpenSettingsCommand
        {
            // A new command object is returned on every read.
            get { return new NavigateToSettingsCommand(); }
        }

        public bool Loaded { get; internal set; }
        public XDataTable SourceDataTable
        {
            get
            {
                return sourceDataTable;
            }

            set
            {
                sourceDataTable = value;
            }
        }

        /// <summary>
        /// Defaults to true, so the item strip can show unless a caller turns it off.
        /// </summary>
        private bool _ItemsAllowed = true;
        public bool ItemsAllowed
        {
            get
            {
                return _ItemsAllowed;
            }
            set
            {
                SetProperty(ref _ItemsAllowed, value);
                // Runs after SetProperty because RefreshVisibility reads the stored _ItemsAllowed
                // value.
                RefreshVisibility();

            }
        }
        public NavigationViewModel()
        {
            // Subscribing here makes later changes to Dashboards or SelectedDashboard refresh
            // strip visibility.
            this.PropertyChanged += NavigationViewModel_PropertyChanged;
            
            DashboardSelectedCommand = new Command<object>(TabDashboardList_ItemTapped);
            // Item taps can only execute while IsNotBusy is true; dashboard taps and swipes have
            // no such condition.
            DashboardItemSelectedCommand = new Command<object>(TabDashboardItemList_ItemTapped, x => IsNotBusy);
            DashboardSwipeCommand = new Command<string>(DashboardSwiped);
            // The virtual DoCreateToolbarItems is reached from this constructor, so a derived
            // override runs before the derived class's own constructor body.
            CreateToolbarItems();
        }

        private async void DashboardSwiped(string SwipeDirection)
        {
            // Compared in lower case, so "Left" and "LEFT" also move forward; any string other
            // than left or right does nothing.
            if (SwipeDirection.ToLower()=="left")
            {
                await NavigateToNextDashboard();
            }
            if (SwipeDirection.ToLower() == "right")
            {
                await NavigateToPreviousDashboard();
            }
        }

        private async Task NavigateToPreviousDashboard()
        {
           // If SelectedDashboard is not in Dashboards, IndexOf returns -1, so the previous index
           // is -2 and nothing opens, while NavigateToNextDashboard gets 0 and opens the first
           // dashboard.
           var CurrentIndex = Dashboards.IndexOf(SelectedDashboard);
            var PreviousIndex = CurrentIndex - 1;
            await OpenDashboardByIndex(PreviousIndex);
        }

        private async Task OpenDashboardByIndex(int DashboardIndex)
        {
            // Out-of-range indexes are ignored, so there is no wrap-around: with 3 dashboards,
            // swiping right at index 0 asks for -1 and swiping left at index 2 asks for 3, and
            // both do nothing.
            if (DashboardIndex>=0 && DashboardIndex<Dashboards.Count)
            {
                var DashboardToOpen = this.Dashboards[DashboardIndex];
                await OpenDashboard(DashboardToOpen);
            }            
        }

        private async Task NavigateToNextDashboard()
        {
            var CurrentIndex = Dashboards.IndexOf(SelectedDashboard);
            var NextIndex = CurrentIndex + 1;
            await OpenDashboardByIndex(NextIndex);
        }

        public void CreateToolbarItems()
        {
            
            // Items are collected in a fresh collection and assigned once, so ToolbarItems raises
            // a single change.
            var toolItems = new ToolbarItemCollection();
            DoCreateToolbarItems(toolItems);
            ToolbarItems = toolItems;

        }

        /// <summary>
        /// Adds refresh, home and settings in that order; a subclass can override this to change
        /// the set.
        /// </summary>
        protected virtual void DoCreateToolbarItems(ToolbarItemCollection toolItems)
        {
            AddToolbarItem(toolItems, GetRefreshToolbarItem());
            AddToolbarItem(toolItems, GetHomeToolbarItem());
            AddToolbarItem(toolItems, GetOpenSettingsToolbarItem());
        }

        protected void AddToolbarItem(ToolbarItemCollection toolItems, ToolbarItem item)
        {
            // Null items are skipped, which is how a disabled home button is left out.
            if (item != null)
            {
                toolItems.Add(item);
            }
        }

        private ToolbarItem GetHomeToolbarItem()
        {
            // The setting is read only when the toolbar is built, so changing it later has no
            // effect until CreateToolbarItems runs again.
            if (App.ViewModel.CurrentSettings.NavigationShowHomeButton)
            {
                return new ToolbarItem
                {
                    Text = "Home",
                    Command = new ShowHomeMenuCommand(),
                    Icon = "master.png",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                };
            }

            return null;
        }

        private ToolbarItem GetRefreshToolbarItem()
        {
            var result = new ToolbarItem { Command = RefreshCommand, Icon = "icon_refresh.png", Priority = 10000, Order = ToolbarItemOrder.Primary, Text = "Refresh" };
            // IsEnabled is bound to the negation of IsBusy, so refresh is disabled while the view
            // model is busy.
            result.SetBinding(MenuItem.IsEnabledProperty, nameof(this.IsBusy), Xamarin.Forms.BindingMode.Default, new NegateBooleanConverter());

            return result;
        }
        private ToolbarItem GetOpenSettingsToolbarItem()
        {
            var result = new ToolbarItem { Command = OpenSettingsCommand, Icon = "icon_settings.png", Priority = 10002, Order = ToolbarItemOrder.Secondary, Text = "Settings" };

            return result;
        }

        /// <summary>
        /// Left out of JSON serialization; each new instance builds its own toolbar in the
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public ToolbarItemCollection ToolbarItems
        {
            get
            {
                return _toolbarItems;
            }
            set
            {
                SetProperty(ref _toolbarItems, value, nameof(ToolbarItems));
            }
        }

        public T CloneNavVM<T>() where T:NavigationViewModel, new()
        {
            // new T() runs the constructor, so the clone gets its own commands and toolbar.
            var result = new T();
            result.Workspace = Workspace.CloneJson();
            // Only IDs are copied here; DoCloneNavVM then sets the selected objects from the
            // cloned lists.
            result.DashboardID = SelectedDashboard?.ID;
            result.DashboardItemID = SelectedDashboardItem?.ID;
            result.Dashboards = Dashboards.CloneJson();
            DoCloneNavVM(result);
            return result;
        }

        public virtual void DoCloneNavVM(NavigationViewModel cloned)
        {
            // The selected dashboard is looked up by ID in the cloned list, so it refers to the
            // copy, not the original.
            cloned.SelectedDashboard = cloned.Dashboards.FirstOrDefault(x => x.ID == SelectedDashboard?.ID);

            cloned.SelectedDashboardItem = cloned.SelectedDashboard?.DashItems?.FirstOrDefault(x => x.ID == SelectedDashboardItem?.ID);

            // Uses the matching action from the cloned dashboard item when one exists, otherwise a
            // JSON copy of the current action, or null if there is none.
            cloned.SelectedAction = cloned.SelectedDashboardItem?.Actions?.FirstOrDefault(x => x.ID == SelectedAction?.ID) ?? SelectedAction?.CloneJson();          

            // These two values are assigned as-is rather than cloned.
            cloned.Parameters = Parameters;
            cloned.SourceDataTable = SourceDataTable;
        }

        private void NavigationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.Dashboards) || e.PropertyName == nameof(this.SelectedDashboard))
            {
                RefreshVisibility();
            }
        }

        /// <summary>
        /// Drops selections that no longer belong to the current data: the dashboard is cleared
        /// when the workspace's dashboards no longer contain it, and the item is cleared when its
        /// dashboard is gone or does not contain it.
        /// </summary>
        public void SomethingChanged()
        {
            RefreshVisibility();
            if (SelectedDashboard!=null)
            {
                // Comparing to false means a null Workspace or Dashboards keeps the selection,
                // since the comparison then yields null.
                if (this.Workspace?.Dashboards?.Contains(SelectedDashboard) == false)
                {
                    SelectedDashboardItem = null;
                    SelectedDashboard = null;
                }

                if (SelectedDashboardItem!=null)
                {
                    if (SelectedDashboard.DashItems?.Contains(SelectedDashboardItem) == false)
                    {
                        SelectedDashboardItem = null;
                    }
                }

            }
            else
            {
                SelectedDashboardItem = null;
            }

            // Runs after RefreshVisibility so these hides win over what the settings would allow.
            if (SelectedDashboard == null)
            {
                DashboardItemsVisible = false;
            }

            if (Workspace == null)
            {
                DashboardsVisible = false;
            }
        }

        private void RefreshVisibility()
        {
            // The item strip needs ItemsAllowed plus two settings; the dashboard strip needs only
            // its two settings.
            this.DashboardItemsVisible = _ItemsAllowed && App.ViewModel.CurrentSettings.NavigationTopEnabled && App.ViewModel.CurrentSettings.NavigationTopDashboardItemsEnabled;
            this.DashboardsVisible = App.ViewModel.CurrentSettings.NavigationTopEnabled && App.ViewModel.CurrentSettings.NavigationTopDashboardEnabled;
        }
        [JsonIgnore]
        public Command DashboardSelectedCommand { get;  set; }
        [JsonIgnore]
        public Command DashboardItemSelectedCommand { get;  set; }

        public bool DashboardsVisible
        {
            get { return _dashboardsVisible; }
            set { SetProperty(ref _dashboardsVisible, value); }
        }
        public bool DashboardItemsVisible
        {
            get { return _dashboardItemsVisible; }
            set { SetProperty(ref _dashboardItemsVisible, value); }
        }

        public ICommand DashboardSwipeCommand
        {
            get
            {
                return _dashboardSwipeCommand;
            }
            set
            {
                SetProperty(ref _dashboardSwipeCommand, value);
            }
        }

        private async void TabDashboardList_ItemTapped(object parameter)
        {
            // Any parameter that is not a Syncfusion ItemTappedEventArgs, or whose data is not an
            // sDash, yields null here.
            var item = parameter as Syncfusion.ListView.XForms.ItemTappedEventArgs;

            var dashContext = item?.ItemData as sDash;

            await OpenDashboard(dashContext);
        }

        private async Task OpenDashboard(sDash DashboardToOpen)
        {
            // The navigator receives a clone, so the current context's selection stays unchanged.
            var context = this.CloneNavVM<NavigationViewModel>();

            // The target is matched by ID in the cloned list, so the selected dashboard comes from
            // the copy.
            context.SelectedDashboard = context.Dashboards.FirstOrDefault(x => x.ID == DashboardToOpen.ID);

            await App.Navigator.NavigateToDashboardContext(context);
        }

        private async void TabDashboardItemList_ItemTapped(object parameter)
        {
            var item = parameter as Syncfusion.ListView.XForms.ItemTappedEventArgs;

            var dashItemContext = item?.ItemData as sDashItem;

            await OpenDashboardItem(dashItemContext);
        }

        private async Task OpenDashboardItem(sDashItem ADashItem)
        {
            var context = this.CloneNavVM<NavigationViewModel>();
            // The item is looked up in the clone's selected dashboard, so this relies on a
            // dashboard being selected when an item is tapped.
            context.SelectedDashboardItem = context.SelectedDashboard.DashItems.FirstOrDefault(x => x.ID == ADashItem.ID);
            await App.Navigator.NavigateToDashItem(context);
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
    }
}
