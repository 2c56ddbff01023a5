/*
 * Builds the app's master-detail shell. The detail pane is a navigation stack rooted at the main
 * detail page, and the master pane's split mode comes from the current settings when the page is
 * constructed. A message subscription saves the settings whenever an "AllwaysShowHamburgerMenu"
 * message arrives while they are not loading.
 */
using Beltetro.Models;

using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterDetailPage : MasterDetailPage
    {
        /// <summary>
        /// Cleared on the first Appearing event; nothing in this file reads it otherwise.
        /// </summary>
        bool FirstAppearing = true;

        public MainMasterDetailPage()
        {
            InitializeComponent();
          
            // Keeps page content inside the iOS safe area; the setting is scoped to the iOS
            // platform.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            this.Detail = new NavigationPage(new MainDetailPage());

            Appearing += MainMasterDetailPage_Appearing;

            Master.Icon = "master.png";
            Detail.Icon = "master.png";


            ChangeMasterBehaviorFromSettings(App.ViewModel.CurrentSettings);

            MessagingCenter.Subscribe<ObririoSettings>(this, "AllwaysShowHamburgerMenu", async (ObririoSettings settings) =>
              {
                  // Saving is skipped while the settings are loading.
                  if(!settings.Loading)
                  {
                  await settings.SaveToAppProp();
                  }
                  
              });

        }

        void ChangeMasterBehaviorFromSettings(ObririoSettings settings)
        {
            // True gives Split, with the master always beside the detail; false gives
            // SplitOnPortrait.
            if(settings.AllwaysShowHamburgerMenu)
            {
                this.MasterBehavior = MasterBehavior.Split;
            } else
            {
                this.MasterBehavior = MasterBehavior.SplitOnPortrait;
            }
        }

        private void MainMasterDetailPage_Appearing(object sender, EventArgs e)
        {
            if (FirstAppearing)
            {
                FirstAppearing = false;
            }
                
        }
    }


}
