/*
 * View models for an RSS feed list and for a single feed entry. RSSViewModel loads items from Url
 * into an observable collection on Refresh. Its tap command clones its navigation context into an
 * RssItemViewModel, which is opened on a detail page.
 */
using Beltetro.Common;
using Beltetro.Helpers;
using Beltetro.Models;
using OBRIRIO.WEB.Shared.Models;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Beltetro.ViewModels
{
    public class RssItemViewModel : NavigationViewModel
    {
        private RSSItem _rssItem;
        /// <summary>
        /// Title follows the item's title, falling back to RSS Detail, but is updated only when
        /// SetProperty reports a change.
        /// </summary>
        public RSSItem RssItem
        {
            get { return _rssItem; }
            set {
                if (SetProperty(ref _rssItem, value))
                    Title = RssItem?.Title ?? "RSS Detail";
            }
        }

        public RssItemViewModel()
        {

        }
    }


    public class RSSViewModel : NavigationViewModel
    {
        private ObservableCollection<RSSItem> _RSSFeed;
        private string _Url;
        private TWRss _ObririoRssItem;
        private ICommand _openFeedDetail;

        public RSSViewModel()
        {
            RSSFeed = new ObservableCollection<RSSItem>();
            // The command cannot execute while the view model is busy.
            OpenFeedDetail = new Command(async parameter => await NavigateToRSSDetailAsync(parameter), parameter => IsNotBusy);

        }


        /// <summary>
        /// Expects the Syncfusion ItemTappedEventArgs of a list tap; the tapped RSSItem is cloned
        /// into a new detail view model and pushed with the history kept.
        /// </summary>
        public async Task NavigateToRSSDetailAsync(object parameter)
        {
            var r = parameter as Syncfusion.ListView.XForms.ItemTappedEventArgs;
            var rss = r.ItemData as RSSItem;

            var rssDetail = this.CloneNavVM<RssItemViewModel>();
            rssDetail.RssItem = CloneExtension.CloneJson(rss);
            await App.Navigator.NavigateDetailToPage(
                new Pages.RSSFeedDetailPage(rssDetail), true);
        }


        public ObservableCollection<RSSItem> RSSFeed
        {
            get { return _RSSFeed; }
            set { SetProperty(ref _RSSFeed, value); }
        }
        public string Url
        {
            get { return _Url; }
            set { SetProperty(ref _Url, value); }
        }
        public TWRss ObririoRssItem
        {
            get
            {
                return _ObririoRssItem;
            }
            set { SetProperty(ref _ObririoRssItem, value); }
        }


        public ICommand OpenFeedDetail
        {
            get { return _openFeedDetail; }
            set
            {
                SetProperty(ref _openFeedDetail, value);
            }
        }

        /// <summary>
        /// Clears the feed and reloads it from Url; the finally block keeps IsBusy from staying set
        /// after a failed load.
        /// </summary>
        public async Task ReloadRSSAsync()
        {
            IsBusy = true;
            try
            {
                //navigate to page
                Title = SelectedAction?.Name ?? "RSS Feed";
                RSSFeed.Clear();
                var feeds = await RSSHelper.LoadRSSItemsFromUri(Url);
                foreach (var f in feeds)
                {
                    try
                    {
                        RSSFeed.Add(f);
                    }
                    catch
                    {
                        RSSFeed.Remove(f);
                    }
                }

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the base refresh before reloading the feed.
        /// </summary>
        public override async Task Refresh()
        {
            await base.Refresh();
            await ReloadRSSAsync();
        }
    }
}
