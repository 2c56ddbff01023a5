/*
 * Hosts a grid screen driven by a GridViewModel, which must be assigned to GridVM before the page
 * appears. On appearing, the page binds to the view model and subscribes to its ActionsLoaded,
 * DataModelLoaded and DataLoaded events. It then copies the selected action's name into its own
 * title and any parent NavigationPage's title, and optionally runs the refresh command. On
 * disappearing it unbinds and unsubscribes, pairing each appearance with one teardown. The empty
 * virtual handlers are hooks for subclasses, and DoCleanUp releases the view model and bindings.
 */
using System;
using OBRIRIO.WEB.Shared.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridPage : BasePage, IDisposable
    {
    	private Beltetro.ViewModels.GridViewModel _GridVM;
    	/// <summary>
    	/// The setter raises PropertyChanged for GridVM, but the page only uses it as
    	/// BindingContext from OnAppearing onward.
    	/// </summary>
    	public Beltetro.ViewModels.GridViewModel GridVM 
        { 
            get 
            { 
                return _GridVM; 
            } 
            set 
            { 
                _GridVM = value; 
                OnPropertyChanged("GridVM"); 
            } 
        }
        private bool disposedValue = false; 	
        private bool _isRefreshAfterAppearingEnabled = true;

        public GridPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Read on every appearance, so a change takes effect at the next OnAppearing.
        /// </summary>
        public bool IsRefreshAfterAppearingEnabled
        {
            get
            {
                return _isRefreshAfterAppearingEnabled;
            }
            set
            {
                _isRefreshAfterAppearingEnabled = value;
            }
        }        
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = GridVM;
           
            // This runs outside the try, so a null GridVM throws here instead of reaching the
            // alert.
            SetUpEvents();
            try
            {
                var sParentPage = this.Parent as NavigationPage;

                if (sParentPage != null)
                    sParentPage.Title = GridVM?.SelectedAction?.Name;

                Title = GridVM?.SelectedAction?.Name;                
                
                // The null-conditional only covers a missing command; GridVM itself must be
                // non-null here.
                if (IsRefreshAfterAppearingEnabled)
                    GridVM.RefreshCommand?.Execute(null);

            }
            catch (Exception ex)
            {
                // The method is async void so this alert can be awaited; failures from the title
                // update or refresh become a message, not a crash.
                await DisplayAlert("Error on loading data", ex.Message, "OK");
            }
        }
        protected override void OnDisappearing()
        {            
            // Unbinding and unsubscribing stop the view model from holding handlers tied to this
            // hidden page; OnAppearing restores both.
            BindingContext = null;
            CleanupEvents();
            base.OnDisappearing();
        }
        protected virtual void SetUpEvents()
        {            
            GridVM.ActionsLoaded += GridVM_ActionsLoaded;
            GridVM.DataModelLoaded += GridVM_DataModelLoaded;
            GridVM.DataLoaded += GridVM_DataLoaded;
        }
        protected virtual void CleanupEvents()
        {
            // The null check lets this run after DoCleanUp has cleared GridVM, for example from a
            // later OnDisappearing.
            if (GridVM != null)
            {
                
                GridVM.ActionsLoaded -= GridVM_ActionsLoaded;
                GridVM.DataModelLoaded -= GridVM_DataModelLoaded;
                GridVM.DataLoaded -= GridVM_DataLoaded;
            }
        }

        /// <summary>
        /// This and the next two handlers are empty overridable hooks for the view model's load
        /// stages.
        /// </summary>
        protected virtual void GridVM_DataLoaded(object sender, EventArgs e)
        {
           
        }

        

        protected virtual void GridVM_DataModelLoaded(object sender, EventArgs e)
        {
            
        }

        protected virtual void GridVM_ActionsLoaded(object sender, EventArgs e)
        {            

        }

        //******************* Cleanup Support ***************
        protected override void DoCleanUp()
        {
            base.DoCleanUp();
            
            // Unsubscribing must come before GridVM is nulled, because CleanupEvents skips
            // everything once the property is null.
            CleanupEvents();
            GridVM = null;
            UnapplyBindings();
        }

        protected static Models.ObririoSettings GetCurrentSettings()
        {
            // Settings come from the shared App.ViewModel, not from this page's GridVM.
            return App.ViewModel.CurrentSettings;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only the first call changes state; later calls find the flag set and do nothing.
                disposedValue = true;
            }
        }

        ~GridPage()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
