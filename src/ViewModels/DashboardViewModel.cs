/*
 * Loads and shows a dashboard's items, fetching them from the REST client for the current
 * workspace and selected dashboard. Refresh runs the base refresh and then LoadDashItemsWithData,
 * which fills DashboardItems, stores a JSON clone on SelectedDashboard, and then requests the
 * items' data.
 */
using OBRIRIO.Client;
using OBRIRIO.WEB.Shared;
using OBRIRIO.WEB.Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Beltetro.ViewModels
{
    public class DashboardViewModel : NavigationViewModel
    {
        #region Properties

        private ObservableCollection<sDashItem> _dashboardItems;
        public ObservableCollection<sDashItem> DashboardItems { get => _dashboardItems; set => SetProperty(ref _dashboardItems, value); }

        #endregion

        #region Constructors
        public DashboardViewModel() : base()
        {
            ItemsAllowed = false;
        }

        ~DashboardViewModel()
        {
        }

        #endregion

        #region Methods
        public async Task LoadDashItemsWithData()
        {
            try
            {
                ERPIORESTClient client = App.ViewModel.ObririoClient;
                var dashdata = await client.GetDashboardItems(Workspace.ID, SelectedDashboard.ID, true, Parameters as IList<EParams>);
                // The first load takes the fetched collection as is; later loads clear and refill
                // the same instance so bindings keep observing one collection.
                if (DashboardItems == null) DashboardItems = dashdata;
                else
                {
                    DashboardItems.Clear();
                    dashdata.ForEach(DashboardItems.Add);
                }

                // The clone is taken before the data request, so SelectedDashboard holds a
                // separate copy.
                SelectedDashboard.DashItems = CloneExtension.CloneJson(DashboardItems);
                await client.GetDashboardItemsData(Workspace.ID, DashboardItems);
            }
            finally
            {
                // Loaded is set even when a call throws; the exception still propagates, since
                // nothing catches it.
                Loaded = true;
            }
        }

        
        public override async Task Refresh()
        {
            await base.Refresh();
            await LoadDashItemsWithData();
        }
        #endregion
    }
}
