/*
 * Holds the app's main state for the mobile client: the workspace list, the active workspace (kept
 * only as CurrentSettings.CustomerID), the navigation context, the sign-in status and the RSS feed
 * items, all loaded through ObririoClient. A workspace tap goes through WorkspaceSelectorTapped to
 * LoadWorkspace, which stores the choice, saves the settings and calls RefreshData. RefreshData
 * logs in, loads workspaces and their images when none are held, sets SignInRequired and then
 * fires AfterReloadDataRunOnce once before dropping its handlers. Replacing Workspaces raises
 * OnActiveOrganizationChanged and resets the navigation context, and a VisualTheme settings change
 * reapplies the theme.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Beltetro.Common;
using OBRIRIO.Client;
using OBRIRIO.WEB.Shared.Models;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using Beltetro.Models;
using Beltetro.Views;


namespace Beltetro.ViewModels
{
    public class MainViewModel : ModelBase
    {
        /// <summary>
        /// The constructor sets this to an empty collection, so Workspaces starts empty rather than
        /// null.
        /// </summary>
        private ObririoWorkspaces _workspaces;
        public ERPIORESTClient ObririoClient { get; set; }
        public JSONObririoRssItems ObririoRSSFeeds { get; set; }
        public string ErrorMessage { get; set; }

        public ObservableCollection<RSSViewModel> RSSViewModels { get; set; }
        /// <summary>
        /// The context is assigned before the event is raised, so handlers read the new context.
        /// The event fires even when the same context is passed again.
        /// </summary>
        public void ForceNavigationChanged(WorkspaceContextBaseModel wcbm)
        {
            WorkspaceContext = wcbm;
            OnNavigationContextChanged?.Invoke();

        }
        public ObririoWorkspaces Workspaces
        {
            get
            {
                return _workspaces;
            }
            set
            {
                // The reference comparison must happen before SetProperty, because afterwards the
                // field already equals value and a change could no longer be detected.
                bool workspacesChanged = _workspaces != value;
                SetProperty(ref _workspaces, value, "Workspaces");
                if (workspacesChanged)
                {
                    OnActiveOrganizationChanged?.Invoke();

                    // After every real replacement of the list, navigation is reset to a new,
                    // empty context, since the old context may point into the old workspaces.
                    ForceNavigationChanged(new WorkspaceContextBaseModel());


                }
            }
        }
        public Command WorkspaceSelectedCommand
        {
            get
            {
                return _workspaceSelectedCommand;
            }
            set
            {
                SetProperty(ref _workspaceSelectedCommand, value, "WorkspaceSelectedCommand");
            }
        }
        /// <summary>
        /// Builds navigation state for an optional workspace, dashboard and dashboard item, each
        /// level applied only when the level above resolved. Without WorkspaceID the active
        /// workspace is used. A given WorkspaceID must be present in Workspaces, because First
        /// throws when nothing matches.
        /// </summary>
        public async Task<NavigationViewModel> GetNavigationVM(int? WorkspaceID = null, int? DashboardID = null, int? DashboardItemID = null)
        {
            var NVM = new NavigationViewModel();

            var tmpWorkspace = App.ViewModel.ActiveWorkspace;

            if (WorkspaceID == null)
                NVM.Workspace = tmpWorkspace?.CloneJson();
            else
                NVM.Workspace = Workspaces?.First(w => w.ID == WorkspaceID).CloneJson();

            // Dashboards are fetched from the server only when the workspace holds none. The
            // fetched list is stored on NVM only, not on the workspace.
            if (NVM.Workspace.Dashboards == null)
                NVM.Dashboards = await ObririoClient.GetWorkspaceDashboards(NVM.Workspace.ID, 3);
            else
                NVM.Dashboards = NVM.Workspace.Dashboards.CloneJson();

            // FirstOrDefault leaves SelectedDashboard null for an unknown ID, which skips the item
            // loading below.
            if (DashboardID != null)
                NVM.SelectedDashboard = NVM.Dashboards?.FirstOrDefault(d => d.ID == DashboardID);

            if (NVM.SelectedDashboard != null)
            {
                // Items are fetched only when the selected dashboard has none, and are stored on
                // that dashboard object.
                if (NVM.SelectedDashboard.DashItems == null || NVM.SelectedDashboard.DashItems.Count == 0)
                {
                    var tmpData= await ObririoClient.GetDashboardItems(NVM.Workspace.ID, NVM.SelectedDashboard.ID,false);
                    NVM.SelectedDashboard.DashItems = tmpData;
                }

                if (DashboardItemID != null)
                    NVM.SelectedDashboardItem = NVM.SelectedDashboard.DashItems.FirstOrDefault(di => di.ID == DashboardItemID);
            }

            return NVM;
        }

        /// <summary>
        /// For one fixed AID value, the first workspace is returned whatever its ID. Otherwise the
        /// workspace with a matching ID is returned, or null. Any exception falls back to the first
        /// workspace. When Workspaces is null, that fallback also gives null.
        /// </summary>
        public ObririoWorkspace GetWorkspaceByID(long AID)
        {
            try
            {
                if (AID == -784561946573L)
                    return Workspaces?.FirstOrDefault();
                return Workspaces.FirstOrDefault(org => org.ID == AID);
            }
            catch
            {
                return Workspaces?.FirstOrDefault();
            }
        }
        /// <summary>
        /// There is no backing field: each read looks up CurrentSettings.CustomerID in Workspaces
        /// again.
        /// </summary>
        public ObririoWorkspace ActiveWorkspace
        {
            get
            {
                var tmpWS = GetWorkspaceByID(CurrentSettings.CustomerID);

                if (tmpWS != null)
                {
                    // The getter blocks on Wait until dashboards are loaded, so the returned
                    // workspace carries them. A workspace whose list is still empty triggers a
                    // server call on every read.
                    Task.Run(async () =>
                    {
                        try
                        {
                            if (tmpWS.Dashboards == null || tmpWS.Dashboards?.Count == 0)
                            {
                                tmpWS.Dashboards = await ObririoClient.GetWorkspaceDashboards(tmpWS.ID, 3);
                            }
                        }
                        catch (Exception exc)
                        {
                            // Shown once the UI thread is free again: it is waiting here.
                            Device.BeginInvokeOnMainThread(async () => await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error on loading workspace dashboards", exc.Message, "OK"));
                        }
                    }).Wait();
                }
                return tmpWS;
            }
            set
            {
                // Null is stored as -1, the value IsCustomerConfigured treats as no customer.
                if (value == null)
                {
                    CurrentSettings.CustomerID = -1;
                }
                else
                {
                    ObririoWorkspace tmpOrg = null;
                    try
                    {
                        tmpOrg = GetWorkspaceByID(value.ID);
                    }
                    catch
                    {
                    }
                    // The ID is kept only if the workspace is in the current list. Example:
                    // value.ID 12 with no workspace 12 loaded stores -1.
                    CurrentSettings.CustomerID = tmpOrg == null ? -1 : value.ID;
                }
                // Raised by hand because the setter changes settings instead of calling
                // SetProperty.
                OnPropertyChanged("ActiveWorkspace");
            }
        }

        internal async Task ReloadOrganizations()
        {
            // Does nothing when not connected. Workspaces is assigned, firing its change events,
            // before the images are loaded.
            if (!ObririoClient.Connected) return;
            Workspaces = await GetOrganizations();
            await LoadWorkspaceImages(Workspaces);
        }


        public WorkspaceContextBaseModel WorkspaceContext
        {
            get
            {
                return _workspaceContext;
            }
            set
            {
                SetProperty(ref _workspaceContext, value, "WorkspaceContext");
            }
        }


        public async Task<Models.ObririoWorkspaces> GetOrganizations()
        {
            return await ObririoClient.GetWorkspaces();
        }
        /// <summary>
        /// Every workspace ends up with an ImageSrc: the server image when GIDImage is set and the
        /// load succeeds, otherwise the default. A failed load does not stop the loop.
        /// ConfigureAwait(false) lets later iterations continue off the captured context.
        /// </summary>
        public async Task LoadWorkspaceImages(ObririoWorkspaces Workspaces)
        {
            foreach (var workspace in Workspaces)
            {
                if (workspace.GIDImage.HasValue)
                {
                    try
                    {
                        workspace.ImageSrc = await ObririoClient.LoadImageSource(workspace.ID, workspace.GIDImage.Value).ConfigureAwait(false);
                    }
                    catch
                    {
                        workspace.ImageSrc = GetDefaultWorkspaceImage();
                    }
                }
                else
                {
                    workspace.ImageSrc = GetDefaultWorkspaceImage();
                }
            }
        }

        private static ImageSource GetDefaultWorkspaceImage()
        {
            // Loads the default logo from a resource embedded in this assembly.
            return ImageSource.FromResource("Beltetro.Images.WorkspaceLogo.png", typeof(MainViewModel).GetTypeInfo().Assembly);
        }
        /// <summary>
        /// Occurs when [active customer changed].
        /// </summary>
        public event OrganizationChanged OnActiveOrganizationChanged;
        public delegate void OrganizationChanged();
        public event NavigationContextChanged OnNavigationContextChanged;
        public delegate void NavigationContextChanged();
        /// <summary>
        /// Handlers run after a RefreshData with successful sign-in, then all of them are removed.
        /// </summary>
        public event EventHandler AfterReloadDataRunOnce;

        /// <summary>
        /// IsBusy is set for the whole call, which makes WorkspaceSelectorTapped ignore taps
        /// meanwhile. Any error is shown in an alert, and IsBusy is reset in finally.
        /// </summary>
        public async Task LoadWorkspace(ObririoWorkspace tmpActiveCust)
        {
            IsBusy = true;
            try
            {
                ActiveWorkspace = tmpActiveCust;

                // This must be subscribed before SaveSettingsAndReload, whose RefreshData fires
                // it. If sign-in fails, the handler stays subscribed until a later successful
                // refresh.
                AfterReloadDataRunOnce += async (xsender, xe) => await App.Navigator.GoToFirstDashboard();


                await SaveSettingsAndReload();
              
                // Runs only after the reload has returned without throwing.
                ObririoClient.SaveLogoImage(tmpActiveCust.ID, tmpActiveCust.GIDImage);

                
            }
            catch (Exception exc)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", exc.Message, "Cancel");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Clears the list first, then adds one RSSViewModel per fetched item, with Url taken from
        /// rssurl.
        /// </summary>
        public async Task ReloadRSSViewModel()
        {
            RSSViewModels.Clear();
            ObririoRSSFeeds = await ObririoClient.GetRSSFeeds();
            // convert to RSSViewModel
            foreach (var iRss in ObririoRSSFeeds.Result)
            {
                var rVM = new RSSViewModel
                {
                    ObririoRssItem = iRss,
                    Url = iRss.rssurl
                };
                RSSViewModels.Add(rVM);
            }
        }
        internal async Task SaveSettingsAndReload()
        {
            // Settings are saved before Changed is set and before the reload, which logs in with
            // them.
            await CurrentSettings.SaveToAppProp();
            CurrentSettings.Changed = true;
            await RefreshData();
        }
        public MainViewModel()
        {
            WorkspaceSelectedCommand = new Command(WorkspaceSelectorTapped);
            RSSViewModels = new ObservableCollection<RSSViewModel>();
            ErrorMessage = "";
            RSSViewModels.Clear();
            // Settings are created and subscribed before DoVisualThemeChanged reads VisualTheme,
            // and before the client is given the same settings object.
            CurrentSettings = new ObririoSettings();
            CurrentSettings.PropertyChanged += CurrentSettings_PropertyChanged;
            DoVisualThemeChanged();
            ObririoClient = new ERPIORESTClient {Settings = CurrentSettings };
            _workspaces = new ObririoWorkspaces();
        }
        
        private Command _workspaceSelectedCommand;
        /// <summary>
        /// Ignores anything other than an ItemTappedEventArgs, a null item, or a tap while a load
        /// is running.
        /// </summary>
        public async void WorkspaceSelectorTapped(object param)
        {
            if (!(param is Xamarin.Forms.ItemTappedEventArgs tappedEvent) ||
                tappedEvent.Item == null)
                return;
            if (IsBusy)
                return;
            var tmpWorkspace = tappedEvent.Item as ObririoWorkspace;
           
            await LoadWorkspace(tmpWorkspace);
           
        }
        private void CurrentSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only VisualTheme changes reapply the theme.
            if (e.PropertyName == "VisualTheme")
                DoVisualThemeChanged();
        }
        void DoVisualThemeChanged()
            {
            // Returns without change when no IThemeChanger is registered. Theme values other than
            // Light and Dark also leave the theme as it is.
            var tmpThemeChanger = DependencyService.Get<Interfaces.IThemeChanger>(DependencyFetchTarget.GlobalInstance);
            if (tmpThemeChanger == null)
                return;
            switch (CurrentSettings.VisualTheme)
            {
                case VisualThemeEnum.Light:
                    tmpThemeChanger.SetLightTheme();
                    break;
                case VisualThemeEnum.Dark:
                    tmpThemeChanger.SetDarkTheme();
                    break;
                default:
                    break;
            }
        }

        private void SwitchThemeButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns SignInRequired, which every path sets, so Value is always available. Example:
        /// login succeeds and three workspaces are held: no reload, SignInRequired false, handlers
        /// run, result false. Failed login: ErrorMessage carries the client console output and the
        /// result is true.
        /// </summary>
        public async Task<bool> RefreshData(bool withLogin = true)
        {
            try
            {
                // Reassigned because CurrentSettings has a public setter and may now be a
                // different object than the client holds.
                ObririoClient.Settings = CurrentSettings;

                ErrorMessage = "";
                RSSViewModels.Clear();
                if (withLogin)
                    await ObririoClient.LoginAsync();

                if (ObririoClient.Connected)
                {
                    try
                    {
                        // A non-empty list is not fetched again, so a refresh keeps the loaded
                        // workspaces.
                        if (Workspaces == null || Workspaces.Count == 0)
                            await ReloadOrganizations();
                        SignInRequired = false;
                    }
                    catch (Exception exc)
                    {
                        ErrorMessage = exc.Message;
                        SignInRequired = true;
                    }
                }
                else
                {
                    ErrorMessage = "OBRIRIO login failed: " + ObririoClient.Console.Output;
                    SignInRequired = true;
                }
            }
            catch (Exception exc)
            {
                ErrorMessage = exc.Message;
                SignInRequired = true;
            }


            if (SignInRequired==false)
            {
                try
                {
                    AfterReloadDataRunOnce?.Invoke(this, null);
                    
                }
                catch (Exception exc)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("After reload error", exc.Message, "OK");
                }
                finally
                {
                    // Cleared in finally, so the handlers are removed even when one throws.
                    AfterReloadDataRunOnce = null;
                }
            }
            return SignInRequired.Value;
        }
        /// <summary>
        /// Dash items are loaded before the view model is returned.
        /// </summary>
        public async Task<DashboardViewModel> GetDashboardVM(int OrganizationID, int DashboardID)
        {
            var result = new DashboardViewModel
            {
                WorkspaceID = OrganizationID,
                DashboardID = DashboardID
            };
            await result.LoadDashItemsWithData();
            return result;
        }

        public ObririoSettings CurrentSettings
        {
            get
            {
                return _CurrentSettings;
            }
            set
            {
                SetProperty(ref _CurrentSettings, value, "CurrentSettings");
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                SetProperty(ref _isBusy, value, "IsBusy");
            }
        }
        private ObririoSettings _CurrentSettings;
        private bool _isBusy;

        public bool IsServerConfigured
        {
            get
            {
                // All three of server address, user name and password must differ from an empty
                // string.
                return (CurrentSettings.ServerAddress != "") &&
                    (CurrentSettings.Username != "") &&
                    (CurrentSettings.Password != "");
            }
        }

        public bool IsCustomerConfigured
        {
            get
            {
                // -1 is what the ActiveWorkspace setter writes when no workspace is chosen.
                return CurrentSettings.CustomerID > -1;
            }
        }

        private bool? _signInRequired;
        /// <summary>
        /// Stays null until the first RefreshData sets it.
        /// </summary>
        public bool? SignInRequired
        {
            get { return _signInRequired; }
            set { SetProperty(ref _signInRequired, value, "SignInRequired"); }
        }

        public bool CustomerSettingsRequired
        {
            get
            {
                return _customerSettingsRequired;
            }
            set
            {
                SetProperty(ref _customerSettingsRequired, value, "CustomerSettingsRequired");
            }
        }
        private bool _customerSettingsRequired;

        private WorkspaceContextBaseModel _workspaceContext;

        public async Task Logout()
        {
            // Clear empties the list in place without going through the Workspaces setter, so
            // OnActiveOrganizationChanged is not raised here. The active workspace is then reset
            // to -1 before the client logout.
            Workspaces.Clear();
            ActiveWorkspace = null;
            await ObririoClient.Logout();
        }
       
    }

}
