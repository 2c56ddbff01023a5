/*
 * Shows a splash page whose version label and logo are filled each time it appears, the version
 * from a DependencyService lookup and the logo from a static client call whose exceptions are
 * swallowed.
 */
using Beltetro.Interfaces;
using OBRIRIO.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Beltetro.Pages
{
    /// <summary>
    /// ProgressPage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPage
    {
        #region  Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ProgressPage"/> class.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();
        }

        #endregion  Constructors


        #region  Members

        private void LoadSpash()
        {
            // With no registered implementation, Get returns null and ?. leaves the label empty
            // instead of throwing.
            VersionLabel.Text = DependencyService.Get<IApplicationVersion>()?.GetVersionAsString();
            try
            {
                OrgLogoImage.Source = ERPIORESTClient.GetSplashScreenLogoImageSource();
            }
            catch
            {
                // ignore
            }

        }

        #endregion  Members

        #region  Overrides

        /// <summary>
        /// OnAppearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called on every appearance, so both values reload each time the page comes back into
            // view.
            LoadSpash();

        }
        #endregion  Overrides
    }
}
