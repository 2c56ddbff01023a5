/*
 * Shows one data record as a display-only grid of captions and values that is built at runtime. On
 * the first appearance, ContentPage_Appearing binds the page to NavigationVM and loads the
 * action's model through XDataTable. The record either comes from a query run with an EParams list
 * (its first row is used) or is passed in directly as a DataRecord. The handler then adds the
 * action's in-row actions as toolbar items, asks GetValueObjectForParam for a view for each field,
 * and adds an OK button that calls NavigateBack. NavigationVM must be set before the page appears.
 */
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Beltetro.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObririoDetailPage : BasePage
    {
        /// <summary>
        /// Maps each field's DParams to the view made for it, including hidden fields that get no
        /// grid row.
        /// </summary>
        private Dictionary<DParams, View> entries = new Dictionary<DParams, View>();
        /// <summary>
        /// Guards the one-time build so that returning to the page does not add the toolbar items
        /// and grids a second time.
        /// </summary>
        bool FirstAppearing = true;
        private Beltetro.ViewModels.NavigationViewModel _navigationContext;
        public Beltetro.ViewModels.NavigationViewModel NavigationVM
        {
            get
            {
                return _navigationContext;
            }
            set
            {
                _navigationContext = value;
                OnPropertyChanged(nameof(NavigationVM)); // Property change notification                
            }
        }
        public bool ReadOnly { get; set; }

        public ObririoDetailPage()
        {
            InitializeComponent();
            // The indicator binds to the page itself, so it follows IsBusy even after the page's
            // BindingContext is switched to NavigationVM.
            activityIndicator.BindingContext = this;
            Common.ActionExecutor.CreateToolbarHomeItem(this);
        }
        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            // This runs outside the try block, so a null NavigationVM or SelectedAction throws
            // here rather than showing an alert.
            this.BindingContext = NavigationVM;
            App.TrackEvent("Application.Detail.Start");

            // This check runs on every appearance, before the first-appearance guard, and ReadOnly
            // is never set back to false here.
            if (NavigationVM.SelectedAction.AType == enActionType.detail)
            {
                ReadOnly = true;
            }


            if (FirstAppearing == false) { return; }
            FirstAppearing = false;
            this.Title = NavigationVM.SelectedAction.Name;
            // Copies the title to the wrapping NavigationPage so the same text shows there too.
            if (this.Parent is NavigationPage )
            {
                (this.Parent as NavigationPage).Title = this.Title;
            }


            // The finally block clears IsBusy on both success and failure.
            IsBusy = true;
            try
            {
                ObservableCollection<DParams> DetailParams = new ObservableCollection<DParams>();
                XDataTable DataTable = new XDataTable();
                DataTable.WorkspaceID = NavigationVM.Workspace.ID;
                DataTable.Action = NavigationVM.SelectedAction;
                DataRecord ActualRow;
                // If Parameters is neither an EParams list nor a DataRecord, ActualRow is null and
                // every field shows an empty value.
                if (NavigationVM.Parameters is IList<EParams>)
                {
                    DataTable.Parameters.Params = NavigationVM.Parameters as IList<OBRIRIO.WEB.Shared.Models.EParams>;
                    await DataTable.LoadModel();
                    await DataTable.LoadData();
                    ActualRow = DataTable.DataSource.FirstOrDefault();
                }
                else
                {
                    DataTable.Parameters.Params = null;
                    await DataTable.LoadModel();
                    ActualRow = NavigationVM.Parameters as DataRecord;
                }

                await DataTable.LoadDatasetActions();

                // Only actions rendered in-row become toolbar items, and they receive the shown
                // record and the field definitions.
                var toolbarItems = ActionExecutor.CreateToolbarItemsFromActions(NavigationVM, DataTable.DatasetActions.Where(a => a.ARender == enActionRender.InRow), DataTable.FieldDefinitions, ActualRow);
                foreach (var actualToolBarItem in toolbarItems)
                {
                    this.ToolbarItems.Add(actualToolBarItem);
                }

                if (DetailParams == null) { return; }

                Grid ParamsGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                rootStackLayout.Children.Add(new ScrollView() { Content = ParamsGrid });
                // Seven columns in total: 5-unit gutters separate an Auto caption column (1), a
                // Star value column (3) and an 80-unit column (5).
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 80 });
                ParamsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });

                // A 10-unit spacer row sits above the first field.
                ParamsGrid.RowDefinitions.Add(new RowDefinition() { Height = 10 });

                foreach (sDCol ppar in DataTable.FieldDefinitions)
                {
                    object val = null;
                    if (ActualRow != null)
                    {
                        ActualRow.Values.TryGetValue(ppar.SysName, out val);
                    }
                    // ParEdit is true only for fields not flagged hidden, and it decides below
                    // whether the field gets a grid row. Cond takes the public name.
                    DParams actParam = new DParams() { DType = ppar.DType, ValName = ppar.SysName, ParCaption = ppar.PubName, ParEdit = !ppar.isHidden, Val = val, Cond = ppar.PubName };
                    Label lbl;
                    View valueObject;
                    GetValueObjectForParam(actParam, ppar, out lbl, out valueObject);
                    if (valueObject != null)
                    {
                        if (actParam.ParEdit)
                        {
                            // The row index passed to Children.Add is the definition count after
                            // this add, so every visible field takes a new row beneath those
                            // already present.
                            ParamsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            ParamsGrid.Children.Add(lbl, 1, ParamsGrid.RowDefinitions.Count);
                            ParamsGrid.Children.Add(valueObject, 3, ParamsGrid.RowDefinitions.Count);
                        }
                        // Hidden fields still get a view and are recorded here, although they are
                        // not placed in the grid.
                        entries.Add(actParam, valueObject);
                    }
                }
                // Adds a trailing Auto row after the last field.
                ParamsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                Grid ButtonGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

                ButtonGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                ButtonGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                // The single OK button goes in the middle of three equal columns and closes the
                // page through CancelBtn_Clicked.
                Button btn1 = new Button { Text = "OK", HorizontalOptions = LayoutOptions.FillAndExpand };
                btn1.Clicked += CancelBtn_Clicked;
                ButtonGrid.Children.Add(btn1, 1, 0);

                rootStackLayout.Children.Add(ButtonGrid);

            }
            catch (Exception se)
            {
                // Any failure while loading or building shows its message, and whatever was
                // already added to the page stays in place.
                await DisplayAlert("Error on loading data", se.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }

        }


        /// <summary>
        /// Builds a caption label ending in a colon and a display-only view for one field. When
        /// EditType is cNone or cInvis and DType is set, EditType is first derived from DType. A
        /// field whose Proto starts with "isimage" gets an Image, and a Val that is not an
        /// ImageSource leaves it with no source. A checkbox type gets a disabled Switch, so Val
        /// must be a bool or null for the cast to succeed. Every other type gets a Label that shows
        /// Val as text, empty when Val is null, and takes the caption's Style.
        /// </summary>
        private static void GetValueObjectForParam(DParams param, sDCol FieldDef, out Label label, out View valueObject)
        {
            label = new Label { Text = param.ParCaption + ":", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };


            if (param.DType != null)
            {
                if (param.EditType == enEditType.cNone || param.EditType == enEditType.cInvis)
                {
                    param.EditType = XDataTable.DataTypeToEnEdit(param.DType);
                }
            }
            if (FieldDef.Proto != null && FieldDef.Proto.StartsWith("isimage"))
            {
                Image img = new Image();
                img.Source = param.Val as ImageSource;
                valueObject = img;
                return;
            }

            switch (param.EditType)
            {
                case enEditType.cCheckBox:
                    Switch lSw = new Switch();
                    lSw.IsToggled = (bool?)param.Val == true;
                    lSw.IsEnabled = false;
                    lSw.VerticalOptions = LayoutOptions.Center;
                    valueObject = lSw;
                    break;
                default:
                    Label lbl = new Label { Text = param.Val?.ToString(), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                    lbl.Style = label.Style;
                    valueObject = lbl;
                    break;
            }

           
        }

        /// <summary>
        /// Pops from the modal stack when this page is on it, and from the navigation stack
        /// otherwise. Any failure is shown as an alert rather than thrown to the caller.
        /// </summary>
        private async System.Threading.Tasks.Task NavigateBack()
        {
            try
            {
                if (Navigation.ModalStack.Any(x => x == this))
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Error on going back.", e.Message, "OK");
            }
        }
        /// <summary>
        /// This handler is wired to the OK button.
        /// </summary>
        private async void CancelBtn_Clicked(object sender, EventArgs e)
        {
            await NavigateBack();
        }
    }
}
