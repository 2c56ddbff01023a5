using OBRIRIO.WEB.Shared.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.Common;
using Beltetro.Models;
using Beltetro;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionsPopupPage : PopupPage
    {
        public delegate void ActionSelectedHandler(object sender, sAction selectedAction);

        public ObservableCollection<sAction> Actions { get; set; }
        public sAction SelectedAction { get; set; }

        public event ActionSelectedHandler OnActionSelected;

        public ActionsPopupPage()
        {
            InitializeComponent();
            // Background follows the current visual theme, black for Dark and white otherwise; UWP
            // always uses dim gray, overriding the theme.
            var _bgColor = App.ViewModel.CurrentSettings.ActualVisualTheme == VisualThemeEnum.Dark ? Color.Black : Color.White;
            if (Device.RuntimePlatform == Device.UWP) _bgColor = Color.DimGray;
            this.rootStack.BackgroundColor = _bgColor;
            this.listView.BackgroundColor = _bgColor;
            this.rootFrame.BackgroundColor = _bgColor;
            this.insideStack.BackgroundColor = _bgColor;
            // Android gets a fixed 40-unit row height; other platforms keep the default.
            if (Device.RuntimePlatform == Device.Android) listView.RowHeight = 40;
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item that is not an sAction leaves SelectedAction null, and listeners are
            // still notified with null.
            SelectedAction = e.Item as sAction;
            // The popup is closed before OnActionSelected is raised, so a handler that opens
            // another page or popup does not stack on top of this one.
            await Navigation.PopPopupAsync();
            OnActionSelected?.Invoke(this, SelectedAction);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ItemsSource is set from Actions on every appearance, replacing the XAML binding, so
            // Actions must be filled before the popup is shown.
            listView.ItemsSource = Actions;
            // The handler is added each time the page appears and removed when it disappears, so
            // a popup shown again raises OnActionSelected once per tap.
            this.listView.ItemTapped += this.ListView_ItemTapped;
        }

        protected override void OnDisappearing()
        {
            this.listView.ItemTapped -= this.ListView_ItemTapped;
            base.OnDisappearing();
        }

        #region Animations

        //
        // Summary:
        //     Called when [appearing animation begin].
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        //
        // Summary:
        //     Called when [appearing animation end].
        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        //
        // Summary:
        //     Called when [disappearing animation begin].
        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        //
        // Summary:
        //     Called when [disappearing animation end].
        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        //
        // Summary:
        //     Called when [appearing animation begin] async.
        //
        // Returns:
        //     Task
        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        //
        // Summary:
        //     Called when [appearing animation end] async.
        //
        // Returns:
        //     Task
        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        //
        // Summary:
        //     Called the when [disappearing animation begin] async.
        //
        // Returns:
        //     Task
        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        //
        // Summary:
        //     Called the when [disappearing animation end] async.
        //
        // Returns:
        //     Task
        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        #endregion

        #region Override Methods

        //
        // Summary:
        //     Called when [button back is pressed].
        //
        // Returns:
        //     True if value.
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        //
        // Summary:
        //     Called when [background is clicked].
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
        #endregion

        async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }


    }
}
