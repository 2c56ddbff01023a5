/*
 * Shows the details of one RSS item, with the page bound to its view model only while it is
 * visible. A button builds a web view model from the item's view model, fills it with the item's
 * link and title, and opens it modally.
 */
using System;
using Beltetro.Common.Commands;
using Beltetro.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RSSFeedDetailPage : BasePage
	{
        #region Properties
        RssItemViewModel _rssItemVM;
        public RssItemViewModel RssItemVM 
        {
            get { return _rssItemVM; }
            set
            {
                _rssItemVM = value;
                OnPropertyChanged(nameof(RssItemVM));
            }
        }
        #endregion

        public RSSFeedDetailPage (RssItemViewModel VM)
		{
            RssItemVM = VM;

			InitializeComponent ();

        }

        protected override void OnAppearing()
        {
            // Set here rather than in the constructor so the binding comes back each time the page
            // reappears after OnDisappearing cleared it.
            BindingContext = RssItemVM;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Drops the page's bindings to the view model while it is hidden.
            BindingContext = null;
            base.OnDisappearing();
        }

        private void btnOpenWebLink_Clicked(object sender, EventArgs e)
        {
            var webVM = RssItemVM.CloneNavVM<WebViewModel>();
            webVM.Link = RssItemVM.RssItem.Link;            
            webVM.Title = RssItemVM.RssItem.Title;

            // open link
            new NavigateToWebViewPage{  ShowModal = true }.Execute(webVM);
        }
    }
}
