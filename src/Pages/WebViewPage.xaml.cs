#pragma warning disable RECS0165

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WebViewPage : BasePage {
        Beltetro.Interfaces.IUrlLink _navigationContext;

        public Beltetro.Interfaces.IUrlLink NavVM {
            get { return _navigationContext; }
            set {
                _navigationContext = value;
                OnPropertyChanged (nameof (NavVM));
            }
        }

        /// <summary>
        /// Creates a new instance of the WebViewPage class.
        /// </summary>
        public WebViewPage () {
            InitializeComponent ();
        }

        /// <summary>
        /// Invoked when the page is displayed.
        /// </summary>
        protected override void OnAppearing () {
            base.OnAppearing ();

            // Page size is exactlt defined after OnAppearing
            RSSPageWebView.WidthRequest = Width;
            RSSPageWebView.HeightRequest = Height;
            // NavVM must be set before the page appears. Title, toolbar items and the web view's
            // Link bind only from here, and binding Link starts the load.
            BindingContext = NavVM;
        }

        /// <summary>
        /// Invoked when the page is removed.
        /// </summary>
        protected override void OnDisappearing () {
            // The next OnAppearing rebinds from NavVM, so the page can be shown again.
            BindingContext = null;
            base.OnDisappearing ();
        }

        void RSSPageWebView_Navigating (object sender, WebNavigatingEventArgs e) {
            IsBusy = true;
        }

        /// <summary>
        /// Navigated also fires when a load fails, so busy is cleared either way.
        /// </summary>
        void RSSPageWebView_Navigated (object sender, WebNavigatedEventArgs e) {
            IsBusy = false;
        }
    }
}
