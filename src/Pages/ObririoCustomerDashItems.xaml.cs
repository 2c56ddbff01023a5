/*
 * Displays the dashboard view model's items in a Syncfusion list view and fits the number of grid
 * columns to the list's width. DashboardVM must be assigned before the page appears: OnAppearing
 * binds it, subscribes to size changes and starts a refresh if it has not loaded yet.
 * OnDisappearing reverses the subscription and binding. DoCleanUp then tears down the list,
 * navigation view and view model.
 */
using Beltetro.Helpers;
using Beltetro.ViewModels;
using Syncfusion.ListView.XForms;
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObririoCustomerDashItemsPage : BasePage, IDisposable
    {
        #region Class Variables
        #region Privates
        private DashboardViewModel _dashboardVM;
        #endregion
        #endregion

        #region Class Properties
        #region Publics
        public DashboardViewModel DashboardVM
        {
            get => _dashboardVM;
            set
            {
                // Raises the change notification only when a different instance is assigned.
                if (value != _dashboardVM)
                {
                    _dashboardVM = value;
                    OnPropertyChanged();
                }
            }
        }
        public DateTime LastResize { get; private set; }
        #endregion
        #endregion

        #region Class Constructors
        public ObririoCustomerDashItemsPage()
        {
            InitializeComponent();
            // One shared selector instance supplies the item templates.
            DashListView.ItemTemplate = Views.DashItemTemplateSelector.Singleton;
        }
        #endregion

        #region Class Methods
        protected override void OnDisappearing()
        {
            if (DashListView != null)
                DashListView.SizeChanged -= DashListView_SizeChanged;

            BindingContext = null;
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = DashboardVM;
            DashListView.SizeChanged += DashListView_SizeChanged;

            // A null DashboardVM would throw here.
            if (!DashboardVM.Loaded)
                DashboardVM.RefreshCommand.Execute(null);

        }
        private void DashListView_SizeChanged(object sender, EventArgs e)
        {
            // Any failure while resizing is swallowed so it does not escape the size-changed
            // event.
            try { DosfListResize(); } catch { }
        }
        private bool TimerResize()
        {
            // Debounce: each call within 250 ms of LastResize pushes it forward and returns true.
            // Once a call arrives later than that, it resizes and returns false, or true if the
            // resize threw.
            if (DateTime.Compare(LastResize.AddMilliseconds(250), DateTime.Now) < 0)
            {
                try { DosfListResize(); } catch { return true; }
                return false;
            }

            LastResize = DateTime.Now;
            return true;
        }
        private void DosfListResize()
        {
            // Applies only when the list uses a grid layout.
            if (DashListView.LayoutManager is GridLayout layout)
            {
                var scount = layout.SpanCount;
                // One column per full 500 units of width, plus one. For example, a width of 1200
                // gives 3 columns, capped to 2 when there are only two items. An empty list keeps
                // the width-based count.
                var rscount = ((int)DashListView.Width / 500) + 1;
                if (DashListView.DataSource?.Items != null && rscount > DashListView.DataSource.Items.Count && DashListView.DataSource.Items.Count > 0)
                    rscount = DashListView.DataSource.Items.Count;

                // Assigns only on change, so an unchanged count causes no re-layout.
                if (scount != rscount)
                    layout.SpanCount = rscount;

            }

        }
        protected override void DoCleanUp()
        {
            base.DoCleanUp();
            // Unsubscribes before the list is released so the handler cannot run against it.
            if (DashListView != null)
                DashListView.SizeChanged -= DashListView_SizeChanged;


            LeakUtils.CleanSfListView(DashListView);
            DashListView = null;
            NavView.Dispose();
            NavView = null;
            // The page disposes the view model it was given, so that instance is not reused
            // afterwards.
            DashboardVM.Dispose();
            DashboardVM = null;
        }
        #region IDispose
        bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                this.disposedValue = true;
            }
        }
        ~ObririoCustomerDashItemsPage()
        {

            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #region Events

        private void DashListView_ItemDisappearing(object sender, Syncfusion.ListView.XForms.ItemDisappearingEventArgs e)
        {

        }
        #endregion
        #endregion
    }
}
