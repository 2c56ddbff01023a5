/*
 * Drives page navigation in the detail pane of the app's master-detail page. Each public
 * navigation method builds a view model for a target page (dashboard, grid, list, pager, edit) and
 * sends the page through NavigateDetailToPage. NavigateDetailToPage pushes onto the detail
 * NavigationPage, trims the back stack according to the current settings and restyles the nav bar.
 * Tapped dashboard items are sent to an implicit grid navigation, to a single action, or to a
 * popup of choices. Several calls end by telling App.ViewModel that the navigation context
 * changed.
 */
using Beltetro.Common;
using Beltetro.Models;
using Beltetro.Pages;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Beltetro.ViewModels
{
    public class PageNavigator
    {       
        /// <summary>
        /// Captured from App.MasterDetailPage when the navigator is constructed, so a later change
        /// to App.MasterDetailPage is not seen here.
        /// </summary>
        public MasterDetailPage MDPage { get; set; }
        public PageNavigator()
        {
            MDPage = App.MasterDetailPage;
        }

        ~PageNavigator()
        {
            MDPage = null;
        }

        /// <summary>
        /// Opens the first dashboard of the active workspace and does nothing when there is no
        /// workspace, no dashboard list or an empty one. The navigation context is fetched first,
        /// and the navigation itself is deferred by 200 ms and run on the UI thread.
        /// </summary>
        public async Task GoToFirstDashboard()
        {
            await Task.Delay(1);
            var m = App.ViewModel.ActiveWorkspace?.Dashboards?.FirstOrDefault();
            if (m != null)
            {
                var newNavCtx = await App.ViewModel.GetNavigationVM(null, m.ID);
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
               {
                   Device.BeginInvokeOnMainThread(async () =>
                   {
                       await NavigateToDashboardContext(newNavCtx);
                   });
                   // Returning false makes the timer fire only once.
                   return false;
               });
            }
        }

        /// <summary>
        /// showModal does not push modally; it only makes the stack be kept as if history were
        /// enabled. For example, with history enabled and a max length of 3, a fourth push trims
        /// the oldest page so three remain.
        /// </summary>
        public async Task NavigateDetailToPage(Page APage, bool showModal = false)
        {
            NavigationPage navigationPage = MDPage.Detail as NavigationPage;
            ConfigureNavBar(navigationPage);
            if (GetCurrentSettings().NavigationHistoryEnabled || showModal)
            {
                await navigationPage.Navigation.PushAsync(APage, true);
                // A dashboard page resets the history to just itself when ResetHistoryOnDashboard
                // is set.
                if (GetCurrentSettings().ResetHistoryOnDashboard && APage is ObririoCustomerDashItemsPage)
                    ClearNavigationHistory(navigationPage, 1);
                else
                    ClearNavigationHistory(navigationPage, GetNavigationHistoryMaxLength());
            }
            else//otherwise clear previous history to save memory!
                { 
                // With history disabled, only the newly pushed page is left on the stack.
                await navigationPage.Navigation.PushAsync(APage, true);
                ClearNavigationHistory(navigationPage, 1);
            }

            //hide the master of the split view to display the content automatically
            if (MDPage.MasterBehavior == MasterBehavior.SplitOnPortrait)
                MDPage.IsPresented = false;
        }

        private static ObririoSettings GetCurrentSettings()
        {
            return App.ViewModel.CurrentSettings;
        }

        private static int GetNavigationHistoryMaxLength()
        {
            return App.ViewModel.CurrentSettings.NavigationHistoryMaxLength;
        }

        /// <summary>
        /// A MainDetailPage at the bottom is dropped first whenever another page sits above it.
        /// Then the oldest pages are removed until at most HistorySize remain, but the top page is
        /// never removed, so HistorySize 0 and 1 behave alike. Removed pages lose their
        /// BindingContext and are cleaned up if they implement ICleanable.
        /// </summary>
        private static void ClearNavigationHistory(NavigationPage navigationPage, int HistorySize)
        {
            if (navigationPage == null) return;

            //ensure correct colors and icons for nav det!
            ConfigureNavBar(navigationPage);

            //Remove only detail pages!
            if (navigationPage.Navigation.NavigationStack.Count > 1
                && navigationPage.Navigation.NavigationStack.First() is MainDetailPage)
                navigationPage.Navigation.RemovePage(navigationPage.Navigation.NavigationStack.First());

            //clear history
            while (navigationPage.Navigation.NavigationStack.Count > HistorySize
                && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                // First() is the bottom of the stack, the oldest page.
                var p = navigationPage.Navigation.NavigationStack.First();
                p.BindingContext = null;
                navigationPage.Navigation.RemovePage(p);
                if (p is Interfaces.ICleanable)
                {
                    (p as Interfaces.ICleanable).CleanUp();
                }
            }

        }

        /// <summary>
        /// Applies the current settings to the page now on top: the master icon, back button
        /// visibility (written only when it differs) and the navigation bar, hidden when
        /// NavigationHideToolBar is true.
        /// </summary>
        private static void ConfigureNavBar(NavigationPage navigationPage)
        {
            if (navigationPage == null) return;

            navigationPage.Icon = "master";
            navigationPage.CurrentPage.Icon = "master";
            if (NavigationPage.GetHasBackButton(navigationPage.CurrentPage) != App.ViewModel.CurrentSettings.NavigationShowBackButton)
                NavigationPage.SetHasBackButton(navigationPage.CurrentPage, App.ViewModel.CurrentSettings.NavigationShowBackButton);
            NavigationPage.SetHasNavigationBar(navigationPage.CurrentPage, !App.ViewModel.CurrentSettings.NavigationHideToolBar);
        }

        /// <summary>
        /// Builds a navigation context for a dashboard of the active workspace, attaches the
        /// optional parameters and opens it.
        /// </summary>
        public async Task NavigateToDashboard(int dashboardID, IList<EParams> Parameters = null)
        {
            var newNavCtx = await App.ViewModel.GetNavigationVM(App.ViewModel.ActiveWorkspace.ID, dashboardID);
            newNavCtx.Parameters = Parameters;
            await NavigateToDashboardContext(newNavCtx);
        }

        /// <summary>
        /// The page's dashboard list keeps only navigation level 1 entries plus the target itself.
        /// For example, levels 1, 1, 2, 2 with the target at level 2 leave three entries, and the
        /// target is then selected from that filtered list.
        /// </summary>
        public async Task NavigateToDashboardContext(NavigationViewModel navigationContext)
        {
            //navigate to page
            var page = new ObririoCustomerDashItemsPage()
            {
                DashboardVM = new DashboardViewModel()
                {
                    WorkspaceID = navigationContext.Workspace.ID,
                    DashboardID = navigationContext.SelectedDashboard.ID,
                    Workspace = CloneExtension.CloneJson(navigationContext.Workspace),
                    Dashboards = CloneExtension.CloneJson<ObservableCollection<sDash>>(navigationContext.Dashboards),
                    Parameters = navigationContext.Parameters
                }
            };

            //Remove dashboards greater than 1, because that will be visible via child navigation; exception if  self
            foreach (var d in page.DashboardVM.Dashboards.Where(x => x.NavLevel > 1 && x.ID != page.DashboardVM.DashboardID).ToList())
                page.DashboardVM.Dashboards.Remove(d);


            //ensure that the correct dashboard is selected
            page.DashboardVM.SelectedDashboard = page.DashboardVM.Dashboards.FirstOrDefault(d => d.ID == page.DashboardVM.DashboardID);

            // Awaiting the push first means the navigation change is announced after the page is
            // on the stack.
            await NavigateDetailToPage(page);
            App.ViewModel.ForceNavigationChanged(navigationContext.GetWorkspaceContext());
        }

        /// <summary>
        /// Decides what tapping a dashboard item does, based on its actions rendered in the header:
        /// with none, an implicit navigateTo action to the item's data set opens a grid or list;
        /// exactly one runs directly; several are offered in a popup.
        /// </summary>
        public async Task NavigateToDashItem(NavigationViewModel newcontext)
        {
            // A null action list is replaced with an empty one so the filter below has something
            // to enumerate.
            if (newcontext?.SelectedDashboardItem != null)
                if (newcontext?.SelectedDashboardItem?.Actions == null)
                    newcontext.SelectedDashboardItem.Actions = new ObservableCollection<sAction>();

            var selaction = new ObservableCollection<sAction>(newcontext?.SelectedDashboardItem?.Actions?.Where(x => x.ARender == enActionRender.InHeader));

            if (selaction == null || selaction.Count == 0)//Generate NavigateTo GRID if no action specified
            {
                //generate implicit navigation to grid
                newcontext.SelectedAction = new sAction()
                {
                    ARender = enActionRender.InHeader,
                    DstType = enDestType.dset,
                    IDDst = newcontext.SelectedDashboardItem.IDSet,
                    Name = newcontext.SelectedDashboardItem.Name,
                    AType = enActionType.navigateTo,
                    ShortName = newcontext.SelectedDashboardItem.Name
                };
                await NavigateToGridPageAuto(newcontext);
            }
            else if (selaction.Count == 1)//dont show popup if only one action!
            {
                newcontext.SelectedAction = selaction[0];
                await ActionExecutor.ExecuteAction(newcontext);
            }
            else if (selaction.Count > 1)
            {
                var sp = new ActionsPopupPage()
                {
                    Actions = selaction
                };
                // A data-set navigateTo choice goes through the grid/list selector; any other
                // choice is handed to ActionExecutor.
                sp.OnActionSelected += async (o, selectedAction) =>
                {
                    if (selectedAction != null)
                    {
                        newcontext.SelectedAction = selectedAction;
                        if (selectedAction.DstType == enDestType.dset && selectedAction.AType == enActionType.navigateTo)
                            await NavigateToGridPageAuto(newcontext);
                        else
                            await ActionExecutor.ExecuteAction(newcontext);
                    }
                };

                // The popup reports the choice later through its event, so the navigation change
                // below is announced before the user picks an action.
                await PopupNavigation.Instance.PushAsync(sp);
            }

            //ensure that nav context update is initiated
            App.ViewModel.ForceNavigationChanged(newcontext.GetWorkspaceContext());
        }

        /// <summary>
        /// ShowListForGridData picks the list page over the grid page; both receive a view model
        /// cloned from the context.
        /// </summary>
        public async Task NavigateToGridPageAuto(NavigationViewModel newcontext)
        {
            if (GetCurrentSettings().ShowListForGridData)
                await NavigateToDataListPage(newcontext);
            else
                await NavigateToDataGridPage(newcontext);
        }

        public async Task NavigateToDataGridPage(NavigationViewModel newcontext)
        {
            await NavigateDetailToPage(new SfGridPage()
            {
                GridVM = newcontext.CloneNavVM<SfGridViewModel>()
            });
        }

        public async Task NavigateToDataListPage(NavigationViewModel newcontext)
        {
            await NavigateDetailToPage(new DataListPage()
            {
                GridVM = newcontext.CloneNavVM<ListGridViewModel>()
            });
        }

        /// <summary>
        /// A context that already is a GridViewModel is given to the pager view as it is; any other
        /// context is cloned into a new GridViewModel.
        /// </summary>
        public async Task NavigateToDataPagerView(NavigationViewModel newcontext, bool showModal = false)
        {
            var gridContext = newcontext as GridViewModel;

            if (gridContext != null)
                await NavigateDetailToPage(new DataPagerView()
                {

                    GridVM = gridContext
                }, showModal);
            else
                await NavigateDetailToPage(new DataPagerView()
                {
                    GridVM = newcontext.CloneNavVM<GridViewModel>()
                }, showModal);
        }

        /// <summary>
        /// The context itself, not a clone, becomes the edit view model, and showModal keeps the
        /// earlier history.
        /// </summary>
        public async Task NavigateToEditPage(NavigationViewModel newcontext)
        {
            var editPage = new ObririoEditPage()
            {
                EditVM = newcontext
            };
            await NavigateDetailToPage(editPage, true);
        }

        /// <summary>
        /// Same as NavigateToDataPagerView.
        /// </summary>
        public async Task NavigateToDetailPage(NavigationViewModel newcontext, bool showModal = false)
        {
            await NavigateToDataPagerView(newcontext, showModal);
        }
    }
}
