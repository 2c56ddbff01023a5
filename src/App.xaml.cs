/*
 * Sets up the app shell: the constructor shows a progress page, and OnStart creates the shared
 * MainViewModel, subscribes to it, then refreshes data with login. A change to SignInRequired then
 * picks the main page: a settings page while sign-in is required, otherwise a new master-detail
 * page and navigator. Static members give other code the view model, the navigator, the lazily
 * opened offline database and event tracking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Beltetro.Interfaces;
using Beltetro.Pages;
using Beltetro.ViewModels;
using Device = Xamarin.Forms.Device;
using Syncfusion.Licensing;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using HockeyApp;
using Beltetro.Data;

namespace Beltetro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// True on every platform except Android, and on Android only from 5.0 up; for example,
        /// Android 4.4 gives false and iOS gives true.
        /// </summary>
        public static bool IsNotAndroidOrHigherThanKitKat;

        /// <summary>
        /// Setting this to false makes TrackEvent do nothing on every platform.
        /// </summary>
        public static bool HockeyEnabled = true;

        private static SettingsTabsPage _InitSettingsPage;

        public static MainViewModel ViewModel { get; set; }
        public static MainMasterDetailPage MasterDetailPage { get; set; }
        public static PageNavigator Navigator { get; set; }
        /// <summary>
        /// Because the getter clears the field before testing it, each read builds and returns a
        /// new SettingsTabsPage.
        /// </summary>
        public static SettingsTabsPage InitSettingsPage
        {
            get
            {
                _InitSettingsPage = null;
                if (_InitSettingsPage == null)
                {
                    _InitSettingsPage = new SettingsTabsPage();
                }
                return _InitSettingsPage;
            }
        }

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            InitializeComponent();
            TrackEvent("Application.Start");
            // we do not have data yet at this point,
            // so we do not know what "mainpage" we should draw.
            MainPage = new ProgressPage();
            IsNotAndroidOrHigherThanKitKat = Device.RuntimePlatform != Device.Android || (Device.RuntimePlatform == Device.Android && DeviceInfo.Version >= new Version(5, 0));
        }

        /// <summary>
        /// Android and iOS send events straight to the HockeyApp metrics manager; other platforms
        /// resolve an IEventTracker from the DependencyService and pass the same name, properties
        /// and measurements.
        /// </summary>
        public static void TrackEvent(string eventName, Dictionary<string, string> properties = null, Dictionary<string, double> measurements = null)
        {
            if (HockeyEnabled)
            {
                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                {
                    HockeyApp.MetricsManager.TrackEvent(eventName, properties, measurements);
                }
                else
                {
                    DependencyService.Get<IEventTracker>().TrackEvent(eventName, properties, measurements);
                }
            }
        }

        /// <summary>
        /// Only SignInRequired changes are handled; any other property change falls through the
        /// switch and leaves the page as it is.
        /// </summary>
        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var obj = sender as MainViewModel;
            switch (e.PropertyName)
            {
                case nameof(obj.SignInRequired):

                    if (obj.SignInRequired.Value)
                    {
                        if (!(MainPage is SettingsPage))
                        {
                            MainPage = InitSettingsPage;
                        }
                    }
                    else
                    {
                        // A fresh master-detail page and navigator are built on each sign-in, so
                        // any reference kept to the old navigator goes stale.
                        MasterDetailPage = new MainMasterDetailPage();
                        Navigator = new PageNavigator();
                        MainPage = MasterDetailPage;
                        
                        // With no active workspace, the detail area is sent to the workspace
                        // selector first.
                        if (obj.ActiveWorkspace == null)
                        {
                            await Navigator.NavigateDetailToPage(new WorkspaceSelectorPage(), false);
                        }
                    }

                    break;
            }
        }
        /// <summary>
        /// The database is opened only on the first read of Database, at a platform-specific local
        /// path for offline.db3.
        /// </summary>
        private static Lazy<OfflineDatabase> _Database = new Lazy<OfflineDatabase>(() =>
        {
            return new OfflineDatabase(DependencyService.Get<Beltetro.Interfaces.IFileHelper>().GetLocalFilePath("offline.db3"));
        });

        public static OfflineDatabase Database
        {
            get { return _Database.Value; }
        }

        protected override async void OnStart()
        {
            ViewModel = new MainViewModel();
            ViewModel.CurrentSettings.Changed = true;

            // Subscribing before RefreshData lets the SignInRequired change raised during the
            // first refresh choose the main page.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // This handler reads the static Navigator, which is assigned only in the branch where
            // sign-in is not required.
            ViewModel.AfterReloadDataRunOnce += async (sender, e) =>
            {
                await Navigator.GoToFirstDashboard();
            };

            await ViewModel.RefreshData(withLogin:true);
        }
        protected override void OnSleep()
        {
            TrackEvent("Application.Sleep");
        }
        protected override void OnResume()
        {
            TrackEvent("Application.Resume");
        }
    }
}
