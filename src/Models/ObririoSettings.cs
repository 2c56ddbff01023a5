/*
 * Keeps the app's settings as change-notifying properties and moves them to and from
 * Application.Properties. The constructor calls LoadFromAppProp, which sets each stored setting
 * from its saved value or a built-in default through the generic Read, with Loading true for that
 * span. SaveToAppProp writes them back and asks the platform to persist them. Setters go through
 * ModelBase.SetProperty, and a few also announce a derived value (ActualVisualTheme,
 * NavigationTopEnabled) or send a MessagingCenter message when SetProperty reports a change.
 * Application.Current must exist before an instance is created, since both loading and saving read
 * its Properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Beltetro.Common;
using Xamarin.Forms;

namespace Beltetro.Models
{
    /// <summary>
    /// The app's settings. Created from Application.Properties (Loading is true meanwhile) and
    /// written back there by SaveToAppProp, so they survive a restart.
    /// </summary>
    public class ObririoSettings : ModelBase
    {
        /// <summary>
        /// Backing fields hold their type defaults until LoadFromAppProp assigns the persisted ones
        /// through their property setters, so bindings are notified of the loaded values.
        /// </summary>
        private string _serverAddress;
        private string _username;
        private string _password;
        private long _customerID;
        private VisualThemeEnum _visualTheme;
        private bool _gridShowFilter;
        private bool _showListForGridData;
        private bool _richDashboardItems;
        private bool _navigationTopDashboardEnabled;
        private bool _navigationTopDashboardItemsEnabled;
        private bool _navigationMasterFilterEnabled;
        private bool _allwaysShowHamburgerMenu;
        private bool _navigationHistoryEnabled;
        private int _navigationHistoryMaxLength;
        private bool _resetHistoryOnDashboard;
        private bool _navigationHideToolBar;
        private bool _navigationShowBackButton;
        private bool _navigationShowHomeButton;
        private bool _openWebDirectlyInBrowser;
        /// <summary>
        /// _changed and _fillInData take no part in LoadFromAppProp or SaveToAppProp, so their
        /// values last only as long as this instance.
        /// </summary>
        private bool _changed;
        private SignUpData _fillInData;

        public ObririoSettings()
        {
            // Loading runs inside the constructor, so the instance is fully populated before any
            // caller sees it.
            LoadFromAppProp();
        }

        /// <summary>
        /// True while the settings are being read from Application.Properties.
        /// </summary>
        public bool Loading { get; private set; }

        /// <summary>
        /// Set when the settings were (re)applied and the data depending on them is to be reloaded.
        /// </summary>
        public bool Changed
        {
            get => _changed;
            set => SetProperty(ref _changed, value);
        }

        #region Sign in

        public string ServerAddress
        {
            get => _serverAddress;
            set => SetProperty(ref _serverAddress, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// ID of the active workspace; -1 when none is chosen.
        /// </summary>
        public long CustomerID
        {
            // Kept as a long end to end; -1 is also the value LoadFromAppProp falls back to when
            // nothing is stored.
            get => _customerID;
            set => SetProperty(ref _customerID, value);
        }

        /// <summary>
        /// Data entered on the sign-up page, used once to fill in the sign-in form. Not saved.
        /// </summary>
        public SignUpData FillInData
        {
            get => _fillInData;
            set => SetProperty(ref _fillInData, value);
        }

        #endregion

        #region Appearance

        public VisualThemeEnum VisualTheme
        {
            get => _visualTheme;
            set
            {
                // ActualVisualTheme has no field of its own, so its change is announced here, and
                // only when SetProperty reports that VisualTheme really changed.
                if (SetProperty(ref _visualTheme, value))
                    OnPropertyChanged(nameof(ActualVisualTheme));
            }
        }

        /// <summary>
        /// The theme in effect: the chosen one, or for None the platform's current one.
        /// </summary>
        public VisualThemeEnum ActualVisualTheme
        {
            get
            {
                // An explicit Light or Dark choice wins; only None defers to the platform's theme.
                if (VisualTheme != VisualThemeEnum.None)
                    return VisualTheme;
                // The null-conditional call makes a missing IThemeChanger yield null, which does
                // not equal "dark", so the result then falls back to Light.
                var themeChanger = DependencyService.Get<Interfaces.IThemeChanger>();
                return themeChanger?.GetThemeName() == "dark" ? VisualThemeEnum.Dark : VisualThemeEnum.Light;
            }
        }

        public bool GridShowFilter
        {
            get => _gridShowFilter;
            set => SetProperty(ref _gridShowFilter, value);
        }

        public bool ShowListForGridData
        {
            get => _showListForGridData;
            set => SetProperty(ref _showListForGridData, value);
        }

        public bool RichDashboardItems
        {
            get => _richDashboardItems;
            set => SetProperty(ref _richDashboardItems, value);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The top menu is on while it shows dashboards or dashboard items.
        /// </summary>
        public bool NavigationTopEnabled => NavigationTopDashboardEnabled || NavigationTopDashboardItemsEnabled;

        public bool NavigationTopDashboardEnabled
        {
            get => _navigationTopDashboardEnabled;
            set
            {
                // NavigationTopEnabled is derived from both top-menu flags, so each of their
                // setters raises it; turning dashboards off while items stay on raises it even
                // though the derived value stays true.
                if (SetProperty(ref _navigationTopDashboardEnabled, value))
                    OnPropertyChanged(nameof(NavigationTopEnabled));
            }
        }

        public bool NavigationTopDashboardItemsEnabled
        {
            get => _navigationTopDashboardItemsEnabled;
            set
            {
                if (SetProperty(ref _navigationTopDashboardItemsEnabled, value))
                    OnPropertyChanged(nameof(NavigationTopEnabled));
            }
        }

        public bool NavigationMasterFilterEnabled
        {
            get => _navigationMasterFilterEnabled;
            set => SetProperty(ref _navigationMasterFilterEnabled, value);
        }

        /// <summary>
        /// Also sends the "AllwaysShowHamburgerMenu" message, on which the main page saves the
        /// settings.
        /// </summary>
        public bool AllwaysShowHamburgerMenu
        {
            get => _allwaysShowHamburgerMenu;
            set
            {
                // The message goes out only on a real change; since the field starts false, a
                // stored true sends it during loading.
                if (SetProperty(ref _allwaysShowHamburgerMenu, value))
                    MessagingCenter.Send(this, nameof(AllwaysShowHamburgerMenu));
            }
        }

        public bool NavigationHistoryEnabled
        {
            get => _navigationHistoryEnabled;
            set => SetProperty(ref _navigationHistoryEnabled, value);
        }

        public int NavigationHistoryMaxLength
        {
            get => _navigationHistoryMaxLength;
            set => SetProperty(ref _navigationHistoryMaxLength, value);
        }

        public bool ResetHistoryOnDashboard
        {
            get => _resetHistoryOnDashboard;
            set => SetProperty(ref _resetHistoryOnDashboard, value);
        }

        public bool NavigationHideToolBar
        {
            get => _navigationHideToolBar;
            set => SetProperty(ref _navigationHideToolBar, value);
        }

        public bool NavigationShowBackButton
        {
            get => _navigationShowBackButton;
            set => SetProperty(ref _navigationShowBackButton, value);
        }

        public bool NavigationShowHomeButton
        {
            get => _navigationShowHomeButton;
            set => SetProperty(ref _navigationShowHomeButton, value);
        }

        public bool OpenWebDirectlyInBrowser
        {
            get => _openWebDirectlyInBrowser;
            set => SetProperty(ref _openWebDirectlyInBrowser, value);
        }

        #endregion

        #region Application properties

        private void LoadFromAppProp()
        {
            // Set before the first assignment so anything reacting to the setters below can tell a
            // load from a user change; the finally clears it even when a Read throws.
            Loading = true;
            try
            {
                var props = Application.Current.Properties;
                // Each default applies only when the key is missing or holds null; a stored value,
                // even an empty string or false, is used as it is.
                ServerAddress = Read(props, nameof(ServerAddress), "");
                Username = Read(props, nameof(Username), "");
                Password = Read(props, nameof(Password), "");
                // The default's type fixes T, so -1L makes T long to match CustomerID; a plain -1
                // would make Read convert to int.
                CustomerID = Read(props, nameof(CustomerID), -1L);
                // Read parses enums by name, matching how SaveToAppProp stores VisualTheme with
                // ToString.
                VisualTheme = Read(props, nameof(VisualTheme), VisualThemeEnum.None);
                GridShowFilter = Read(props, nameof(GridShowFilter), true);
                ShowListForGridData = Read(props, nameof(ShowListForGridData), false);
                RichDashboardItems = Read(props, nameof(RichDashboardItems), true);
                NavigationTopDashboardEnabled = Read(props, nameof(NavigationTopDashboardEnabled), true);
                NavigationTopDashboardItemsEnabled = Read(props, nameof(NavigationTopDashboardItemsEnabled), true);
                NavigationMasterFilterEnabled = Read(props, nameof(NavigationMasterFilterEnabled), false);
                // When the stored value is true this assignment sends the AllwaysShowHamburgerMenu
                // message from inside the constructor, while Loading is still true.
                AllwaysShowHamburgerMenu = Read(props, nameof(AllwaysShowHamburgerMenu), false);
                NavigationHistoryEnabled = Read(props, nameof(NavigationHistoryEnabled), true);
                NavigationHistoryMaxLength = Read(props, nameof(NavigationHistoryMaxLength), 10);
                ResetHistoryOnDashboard = Read(props, nameof(ResetHistoryOnDashboard), false);
                NavigationHideToolBar = Read(props, nameof(NavigationHideToolBar), false);
                NavigationShowBackButton = Read(props, nameof(NavigationShowBackButton), true);
                NavigationShowHomeButton = Read(props, nameof(NavigationShowHomeButton), true);
                OpenWebDirectlyInBrowser = Read(props, nameof(OpenWebDirectlyInBrowser), false);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Writes every setting (FillInData excepted) to Application.Properties and saves them.
        /// </summary>
        public async Task SaveToAppProp()
        {
            // The indexer adds a missing key or overwrites an existing one, so repeated saves
            // leave a single entry per setting.
            var props = Application.Current.Properties;
            props[nameof(ServerAddress)] = ServerAddress;
            props[nameof(Username)] = Username;
            props[nameof(Password)] = Password;
            props[nameof(CustomerID)] = CustomerID;
            // Stored as the enum member's name, for example Dark as "Dark", which Read turns back
            // into the enum with Enum.Parse.
            props[nameof(VisualTheme)] = VisualTheme.ToString();
            props[nameof(GridShowFilter)] = GridShowFilter;
            props[nameof(ShowListForGridData)] = ShowListForGridData;
            props[nameof(RichDashboardItems)] = RichDashboardItems;
            props[nameof(NavigationTopDashboardEnabled)] = NavigationTopDashboardEnabled;
            props[nameof(NavigationTopDashboardItemsEnabled)] = NavigationTopDashboardItemsEnabled;
            props[nameof(NavigationMasterFilterEnabled)] = NavigationMasterFilterEnabled;
            props[nameof(AllwaysShowHamburgerMenu)] = AllwaysShowHamburgerMenu;
            props[nameof(NavigationHistoryEnabled)] = NavigationHistoryEnabled;
            props[nameof(NavigationHistoryMaxLength)] = NavigationHistoryMaxLength;
            props[nameof(ResetHistoryOnDashboard)] = ResetHistoryOnDashboard;
            props[nameof(NavigationHideToolBar)] = NavigationHideToolBar;
            props[nameof(NavigationShowBackButton)] = NavigationShowBackButton;
            props[nameof(NavigationShowHomeButton)] = NavigationShowHomeButton;
            props[nameof(OpenWebDirectlyInBrowser)] = OpenWebDirectlyInBrowser;
            // Persists the dictionary immediately; until this call completes the new values exist
            // only in memory.
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// The stored value converted to T (enums are stored by name), or the default when none
        /// is stored.
        /// </summary>
        private static T Read<T>(IDictionary<string, object> props, string key, T defaultValue)
        {
            // TryGetValue covers a missing key and the null check a stored null; both give the
            // default, as on a first start.
            if (!props.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            // Enums come back from their stored name via ToString; a name the enum does not define
            // makes Enum.Parse throw, and LoadFromAppProp lets that escape the constructor.
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), value.ToString());
            // Other types go through Convert.ChangeType with invariant culture, so a stored int 10
            // read with T int stays 10 and read with T long becomes 10L; a value that cannot be
            // converted throws.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
