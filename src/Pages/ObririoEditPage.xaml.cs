/*
 * Builds an edit form at runtime for the selected action of the view model, with one label and one
 * input control per parameter, then sends the edited values to the server and leaves the page.
 * OnAppearing decides read-only mode and builds the form once. CreateEditUI asks
 * GetEditObjectForParam for each parameter's control and stores it in the entries dictionary,
 * keyed by the parameter. OkBtn_Clicked walks the same parameters, reads each control back by
 * casting it according to the parameter's EditType, so the control types built and the casts used
 * must stay in step. After a successful save it either runs the follow-up fetch in the background
 * or fetches and broadcasts a refresh, then pops the page.
 */
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Beltetro.Common;
using Beltetro.ViewModels;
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
    public partial class ObririoEditPage : BasePage
    {
        /// <summary>
        /// Must be set before the page appears, because OnAppearing and CreateEditUI read
        /// EditVM.SelectedAction and EditVM.Parameters without null checks.
        /// </summary>
        private NavigationViewModel _navigationContext;
        public NavigationViewModel EditVM
        {
            get
            {
                return _navigationContext;
            }

            set
            {
                _navigationContext = value;
                // Raises the change notification so that bindings on this property see the new
                // view model.
                OnPropertyChanged(nameof(EditVM));
            }
        }

        /// <summary>
        /// Set to true for detail actions; it disables every edit control and the OK button.
        /// Nothing in this page sets it back to false.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Links each parameter object to the control built for it, so that OkBtn_Clicked can read
        /// values back. A parameter that appears twice makes Add throw, which CreateEditUI reports
        /// as a loading error.
        /// </summary>
        private Dictionary<DParams, View> entries = new Dictionary<DParams, View>();

        /// <summary>
        /// Keeps the form from being built again when the page reappears, which would add a second
        /// scroll view to the root grid and duplicate keys in entries.
        /// </summary>
        private bool FirstAppearing = true;

        public ObririoEditPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The binding context is reassigned on every appearance; the form itself is built only
            // the first time.
            BindingContext = EditVM;

            // Binds the indicator to the page itself, so it follows the IsBusy flag that
            // CreateEditUI and the save step set.
            this.activityIndicator.BindingContext = this;

            App.TrackEvent("Application.Edit.Start");

            // Runs before CreateEditUI, so ReadOnly is already decided when each control's
            // IsEnabled is computed.
            if (EditVM.SelectedAction.AType == enActionType.detail)
            {
                ReadOnly = true;
            }

            if (FirstAppearing) 
            {
                FirstAppearing = false;

                if(this.Parent is NavigationPage np)
                {
                    np.Title = this.Title;
                }

                NavigationPage.SetTitleIcon(this, (EditVM?.SelectedAction?.Image));

                Title = EditVM.SelectedAction.Name;

                await CreateEditUI();
            }

        }

        private async Task CreateEditUI()
        {
            IsBusy = true;

            try
            {
                // If Parameters is null or not a sequence of DParams, nothing is built; the
                // finally block still clears IsBusy.
                if (!(EditVM.Parameters is IEnumerable<DParams> allParams)) return;

                //Set up the edit display grid
                var innerGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                var scrollViewer = new ScrollView() { Content = innerGrid, Orientation = ScrollOrientation.Vertical };
                // The form goes into row 2 of the root grid; rows 3 and 4 are filled later with
                // the hint label and the buttons.
                rootGrid.Children.Add(scrollViewer, 0, 2);


                int rowCounter = 1;
                // Five columns: a 10-unit margin, the auto-sized label, a 10-unit gap, the
                // star-sized control and another 10-unit margin.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
                innerGrid.RowDefinitions.Add(new RowDefinition() { Height = 10 });

                //Create entry field for each parameter
                foreach (var par in allParams)
                {
                    // May change par.EditType from cAuto to a concrete type, which both the checks
                    // below and the read-back in OkBtn_Clicked then use.
                    GetEditObjectForParam(par, out var aLabel, out var editObject);

                    if (!(editObject is null)) 
                    { 
                        // cHideAll parameters get no row and no visible label or control, but are
                        // still stored in entries, so their value is still sent on OK.
                        if (!(par.EditType == enEditType.cHideAll))
                        { 
                            // Children are placed at RowDefinitions.Count, one past the row just
                            // added. For example, the first parameter makes the count 2 and lands
                            // in row 2, leaving row 1 empty after the 10-unit spacer row 0.
                            innerGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto});

                            //Ad an empty row for better visibility
                            rowCounter++;

                            // A control can be edited only if the parameter allows editing and the
                            // page is not read-only.
                            editObject.IsEnabled = par.ParEdit && !ReadOnly;

                            //Add label and entry field to edit grid
                            if (!string.IsNullOrWhiteSpace(par.ParCaption))
                                innerGrid.Children.Add(aLabel, 1, innerGrid.RowDefinitions.Count);

                            // For cInvis the hidden control is left out of the grid; the label
                            // instead spans columns 1 to 3 and is centred.
                            if (!(par.EditType == enEditType.cInvis))
                                innerGrid.Children.Add(editObject, 3, innerGrid.RowDefinitions.Count);
                            else
                            {
                                Grid.SetColumnSpan(aLabel, 3);
                                aLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                aLabel.HorizontalTextAlignment = TextAlignment.Start;
                            }
                        }

                        // Every built control is recorded, visible or not, because OK reads values
                        // only from this dictionary.
                        entries.Add(par, editObject);
                    }
                }

                innerGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                //Ad an empty row for better visibility before buttons
                rowCounter++;

                var buttonGrid = new Grid() { Margin = 5, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                rowCounter++;
                // OK is disabled in read-only mode, while Cancel stays enabled so the user can
                // still leave.
                var okBtn = new Button() { Text = "OK", HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = !ReadOnly };
                okBtn.Clicked += OkBtn_Clicked;

                var cancelBtn = new Button() { Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand };
                cancelBtn.Clicked += CancelBtn_Clicked;

                // Two equal columns: Cancel sits on the left and OK on the right.
                buttonGrid.Children.Add(okBtn, 1, 0);
                buttonGrid.Children.Add(cancelBtn, 0, 0);

                // Only these two action types get a hint, because after OK they run in the
                // background rather than refreshing a table.
                if (EditVM.SelectedAction.AType is enActionType.DataRepeater || EditVM.SelectedAction.AType is enActionType.Automatization)
                {
                    rootGrid.Children.Add(new Label { Text = "Tap on OK to execute action " + EditVM.SelectedAction.Name,
                        Margin = 10,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center }, 0, 3);
                }

                rootGrid.Children.Add(buttonGrid, 0, 4);
            }
            catch (Exception e)
            {
                // Any exception while building, such as an invalid cast in GetEditObjectForParam,
                // ends here and may leave a partly built form.
                await DisplayAlert("Error on loading data", e.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Always creates the label, even when the caption is blank; CreateEditUI then simply does
        /// not add it. Each case in the switch assigns a control, so editObject leaves this method
        /// non-null.
        /// </summary>
        static void GetEditObjectForParam(DParams param, out Label label, out View editObject)
        {
            label = new Label() { Text = param.ParCaption, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };

            editObject = null;

            if (param.DType != null)
            { 
                if (param.EditType == enEditType.cAuto)
                {
                    // Auto parameters with a data type take their concrete edit type from it;
                    // invisible and hidden-all ones keep theirs. The parameter object itself is
                    // changed, so later reads of EditType see the mapped type.
                    param.EditType = XDataTable.DataTypeToEnEdit(param.DType);
                }
            }

            // Each case here must match the cast in OkBtn_Clicked for the same EditType. cHideAll
            // and any unlisted type fall through to a plain Entry.
            switch (param.EditType)
            {
                case enEditType.cTextBox:
                    editObject = new Entry() { Text = param.Val?.ToString() };
                    break;

                case enEditType.cCheckBox:
                    // The three-state box shows a null value as undetermined. The Switch used on
                    // the other branch shows null as off. A Val that is neither bool nor null
                    // makes the cast throw.
                    if (App.IsNotAndroidOrHigherThanKitKat)
                    {
                        editObject = new Syncfusion.XForms.Buttons.SfCheckBox { IsThreeState = true, IsChecked = (bool?)param.Val, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, HeightRequest = 30 };
                    }
                    else
                    {
                        editObject = new Switch { IsToggled = (bool?)param.Val == true };
                    }
                    break;

                case enEditType.cDateTime:
                    editObject = new Views.DateTimeView();
                    // A DateTime or null value is passed through; any other type leaves the view
                    // at its default.
                    if (param.Val is DateTime? || param.Val == null)
                        ((Views.DateTimeView)editObject).DateTimeValue = (DateTime?)param.Val;
                    break;

                case enEditType.cDate:
                    editObject = new DatePicker();
                    // DatePicker has no empty state, so a null or non-DateTime value leaves it at
                    // its default date.
                    if (param.Val is DateTime dt)
                        ((DatePicker)editObject).Date = dt;
                    break;

                case enEditType.cInteger:
                    {
                        // Zero decimal digits limits input to whole numbers, and AllowNull lets a
                        // null value show as empty.
                        editObject = new Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown()
                        {
                            AllowNull = true,
                            MaximumDecimalDigits = 0,
                            Value = param.Val
                        };
                    }
                    break;

                case enEditType.cDecimal:
                    {
                        // Allows up to four decimal digits and parses the input as double.
                        editObject = new Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown()
                        {
                            AllowNull = true,
                            MaximumDecimalDigits = 4,
                            ParsingMode = Syncfusion.SfNumericUpDown.XForms.ParsingMode.Double,
                            Value = param.Val
                        };
                    }
                    break;

                case enEditType.cInvis:
                    // The value travels as text in a hidden Entry, so it is sent back on OK
                    // unchanged unless it is not a string.
                    editObject = new Entry() { Text = param.Val?.ToString(), IsVisible = false};
                    break;

                case enEditType.cAuto:
                default:
                    editObject = new Entry() { Text = param.Val?.ToString() };
                    break;
            }
        }

        private async void OkBtn_Clicked(object sender, EventArgs e)
        {
            var okbtn = sender as Button;

            // OK stays disabled to stop double submits; the page normally navigates away
            // afterwards.
            okbtn.IsEnabled = false;

            try
            {
                // Returning here leaves the method before NavigateBack, so the page stays open
                // with OK disabled.
                if (!(EditVM.Parameters is IEnumerable<DParams> allParams)) return;

                var par = new aPars()
                {
                    IDCust = EditVM.Workspace.ID,
                    IDObject = EditVM.SelectedAction.ID
                };

                // DataRepeater actions use m_dset; every other action type uses m_json_utf8.
                switch (EditVM.SelectedAction.AType)
                { 
                    case enActionType.DataRepeater:
                        par.mType = enRType.m_dset;
                        break;
                    default:
                        par.mType = enRType.m_json_utf8;
                        break;
                }

                var PaList = new ObservableCollection<EParams>();

                foreach (var par1 in allParams)
                {
                    if (entries.TryGetValue(par1, out var edt))
                    {
                        try
                        {
                            // Uses the EditType that GetEditObjectForParam may already have
                            // rewritten, so each cast matches the control that was actually built.
                            switch (par1.EditType)
                            {
                                case enEditType.cCheckBox:
                                    // Repeats the platform check used at creation, because the
                                    // control is either an SfCheckBox or a Switch.
                                    if (App.IsNotAndroidOrHigherThanKitKat)
                                    {
                                        PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Syncfusion.XForms.Buttons.SfCheckBox)edt).IsChecked });
                                    }
                                    else
                                    {
                                        PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Switch)edt).IsToggled });
                                    }
                                    break;

                                case enEditType.cDateTime:
                                    PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Views.DateTimeView)edt).DateTimeValue });
                                    break;

                                case enEditType.cDate:
                                    PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((DatePicker)edt).Date });
                                    break;

                                case enEditType.cInteger:
                                    PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown)edt).Value });
                                    break;

                                case enEditType.cDecimal:
                                    PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown)edt).Value });
                                    break;

                                case enEditType.cAuto:
                                case enEditType.cInvis:
                                default:
                                    // cAuto, cInvis, cHideAll and any other type were built as an
                                    // Entry, so their value is sent as its text string.
                                    PaList.Add(new EParams() { ParName = par1.ParName, ValName = par1.ValName, Val = ((Entry)edt).Text });
                                    break;
                            }
                        }
                        catch
                        {
                            // If a cast or read fails, the parameter's original value is sent,
                            // with DType String and its Cond copied; the normal branches set
                            // neither of those two fields.
                            PaList.Add(new EParams() { DType = enDataType.String, Cond = par1.Cond, ParName = par1.ParName, ValName = par1.ValName, Val = par1.Val });
                        }
                    }
                }

                par.Params = PaList;

                // The busy indicator covers only the network calls, not the collection of values.
                IsBusy = true;

                try
                {
                    var result = await App.ViewModel.ObririoClient.SaveAnyData(par);

                    // Any other status code is not reported; the method still navigates back
                    // afterwards.
                    if (result.StatusCode == 200)
                    {
                        // let data be refreshed on calling page
                        if (EditVM.SelectedAction.AType is enActionType.DataRepeater ||
                            EditVM.SelectedAction.AType is enActionType.Automatization)
                        { 
                            // Fire-and-forget: the page pops right away, and the outcome is
                            // reported through an OS notification. A result that is not a valid
                            // Guid also ends in the catch below.
                            _ = Task.Run (async () =>
                            {
                                try
                                {                                    
                                    await App.ViewModel.ObririoClient.GetAnyDataAsObject(Guid.Parse(result.Result));
                                    await Notification.NotifyOS("Action " + EditVM.SelectedAction.Name + " finished.", "");
                                }
                                catch(Exception exc)
                                {
                                    await Notification.NotifyOS("Action " + EditVM.SelectedAction.Name + " failed.", exc.Message);

                                    // The page has usually been popped already, so the alert is
                                    // shown on the main page, from the UI thread.
                                    await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert("Error on executing action " + EditVM.SelectedAction.Name + ".", exc.Message, "OK"));
                                }
                            });
                        }
                        else
                        { 
                            // Other action types wait here, on the page, for the fetch; a parse or
                            // fetch failure goes to the outer catch and its alert.
                            await App.ViewModel.ObririoClient.GetAnyDataAsObject(Guid.Parse(result.Result));

                            // The sender is the string "DataTableRefresh" and the message name is
                            // "DataTable"; subscribers must use the string sender type and that
                            // name.
                            MessagingCenter.Send<string>("DataTableRefresh", "DataTable");
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }

            }
            catch (Exception exc)
            {
                // After the alert, control still falls through to NavigateBack, so a failed save
                // also closes the page.
                await DisplayAlert("Error on saving data", exc.Message, "OK");
            }

            await NavigateBack();
        }

        /// <summary>
        /// Pops from whichever stack holds the page: the modal stack if the page is on it,
        /// otherwise the navigation stack.
        /// </summary>
        private async Task NavigateBack()
        {
            try { 
                if (Navigation.ModalStack.Any(x => x == this))
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error on going back.", exc.Message, "OK");
            }

        }

        /// <summary>
        /// Leaves without reading entries or sending anything.
        /// </summary>
        private async void CancelBtn_Clicked(object sender, EventArgs e)
        {
            await NavigateBack();
        }

    }
}
