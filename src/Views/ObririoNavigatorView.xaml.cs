/*
 * Xamarin.Forms view with two Syncfusion list views, one for dashboards and one for dashboard
 * items, driven by a NavigationViewModel. The view model comes in through the bindable property or
 * straight as the binding context, and OnBindingContextChanged caches it in _NavigationVM, which
 * the getter returns. When either list's SelectedItem or ItemsSource changes, the selected entry's
 * index is looked up in the view model's collections and that list is scrolled to it, retrying on
 * the main thread.
 */
using System;
using System.Threading.Tasks;
using Beltetro.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObririoNavigatorView : ContentView, IDisposable
    {

        #region Private members

        private bool disposedValue = false;
        private NavigationViewModel _NavigationVM;
        #endregion

        /// <summary>
        /// The change callback passes the bound value to the NavigationVM setter, so binding this
        /// property ends up replacing the BindingContext.
        /// </summary>
        public static readonly BindableProperty NavigationVMProperty = BindableProperty.Create("NavigationVM", typeof(NavigationViewModel), typeof(ObririoNavigatorView), null, BindingMode.OneWay, propertyChanged: (b, o, n) => ((ObririoNavigatorView)b).NavigationVM = (NavigationViewModel)n);

        public NavigationViewModel NavigationVM
        {
            get
            {
                return _NavigationVM;
            }
            set
            {
                try
                {
                    BindingContext = value;
                }
                catch { }

                // The setter never writes _NavigationVM itself; the BindingContext assignment
                // above refreshes it through OnBindingContextChanged, so a null value hides both
                // lists here.
                if (NavigationVM == null)
                {
                    TabDashboardItemList.IsVisible = false;
                    TabDashboardList.IsVisible = false;
                }
            }
        }

        public ObririoNavigatorView()
        {
            InitializeComponent();

            // Both lists share one handler, and the sender tells them apart.
            TabDashboardItemList.PropertyChanged += listView_PropertyChanged;
            TabDashboardList.PropertyChanged += listView_PropertyChanged;

        }


        protected override void OnBindingContextChanged()
        {
            // Any other context type clears the cache, which makes the property handler return
            // early.
            if (BindingContext is NavigationViewModel)
            {
                _NavigationVM = BindingContext as NavigationViewModel;
            }
            else
            {
                _NavigationVM = null;
            }
            base.OnBindingContextChanged();
        }

        private void listView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem" || e.PropertyName == "ItemsSource")
            {
                if (_NavigationVM == null)
                    return;

                var listView = sender as SfListView;
                // The index stays at -1 when the selection is neither model type, and IndexOf also
                // gives -1 for an item that isn't in the collection; either way nothing scrolls.
                int selectedItemIndex = -1;
                if (listView.SelectedItem is OBRIRIO.WEB.Shared.Models.sDash)
                {
                    if (!NavigationVM.DashboardsVisible)
                        return;

                    selectedItemIndex = _NavigationVM.Dashboards.IndexOf(listView.SelectedItem as OBRIRIO.WEB.Shared.Models.sDash);
                }
                else if (listView.SelectedItem is OBRIRIO.WEB.Shared.Models.sDashItem)
                {
                    if (!NavigationVM.DashboardItemsVisible)
                        return;

                    selectedItemIndex = _NavigationVM.SelectedDashboard.DashItems.IndexOf(listView.SelectedItem as OBRIRIO.WEB.Shared.Models.sDashItem);
                }

                if (selectedItemIndex < 0)
                    return;

                Task.Run(async () =>
                {
                    try
                    {
                        var listLayout = listView.LayoutManager as Syncfusion.ListView.XForms.LinearLayout;
                        var cnt = 0;
                        bool error = true;
                        // ScrollToRowIndex can throw before the list has laid out its rows, so
                        // each pass waits 100 ms and posts another try to the main thread. The
                        // flag clears only after a scroll succeeds, which caps the loop at 12
                        // passes, about 1.2 seconds.
                        while (error && cnt < 12)
                        {
                            cnt++;
                            await Task.Delay(100);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    listLayout.ScrollToRowIndex(selectedItemIndex, false);
                                    error = false;
                                }
                                catch (Exception)
                                {
                                }
                                return;
                            });
                        }
                    }
                    catch { }
                });
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Disposal only sets the flag, so calls after the first do nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }

}
