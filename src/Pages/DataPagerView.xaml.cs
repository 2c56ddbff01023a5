/*
 * Shows the selected record of GridVM.DataTable as a two-column form, with a caption in the left
 * column and a bound value view in the right column for each visible field. Buttons for actions
 * tied to a field sit in that field's row, and actions rendered "in row" go into RowActionsFrame.
 * The whole UI is rebuilt from the field definitions when the page appears with definitions
 * already present and again whenever GridVM raises DataLoaded. Every value view binds through an
 * indexer path on the inherited binding context, so changing SelectedRecord updates all rows
 * without rebuilding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Beltetro.ViewModels;
using System.Linq;
using Beltetro.Common;
using OBRIRIO.WEB.Shared.Enums;
using Syncfusion.XForms.Buttons;
using OBRIRIO.TCP.Shared.Enums;
using Beltetro.Common.Converters;
using OBRIRIO.WEB.Shared.Models;
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    public partial class DataPagerView : GridPage
    {

        /// <summary>
        /// Stays true until the first OnAppearing finishes and is then cleared, so only the first
        /// appearance is treated specially.
        /// </summary>
        protected bool First = true;


        public DataPagerView()
        {
            InitializeComponent();

        }

        private IEnumerable<sDCol> Fields { get; set; }

        private Grid PageGrid { get; set; }


        protected override void OnAppearing()
        {
            try
            {
                // Only on the first appearance with field definitions already loaded is the flag
                // false. For example, First = true with definitions present gives false, while a
                // later appearance gives true. In that case the UI is built locally just below
                // instead.
                IsRefreshAfterAppearingEnabled = GridVM?.DataTable?.FieldDefinitions == null || !First;
                base.OnAppearing();

            }
            finally
            {
                // Runs even if the base call throws, so the flag is always restored and later
                // appearances use the normal path.
                IsRefreshAfterAppearingEnabled = true;
                First = false;
            }

            // Without definitions there is nothing to lay out yet, so building waits for
            // GridVM_DataLoaded.
            if (GridVM?.DataTable?.FieldDefinitions != null)
                CreateUI();


        }

        protected override void GridVM_DataModelLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataModelLoaded(sender, e);
        }
        private void CreateGridView()
        {

            // Defaults the selection to the first record. On an empty DataSource it stays null,
            // and the bindings then show their null or fallback values.
            if (GridVM.DataTable.SelectedRecord == null)
                GridVM.DataTable.SelectedRecord = GridVM.DataTable.DataSource.FirstOrDefault();

            // Fields is a deferred query, so it is re-evaluated each time it is enumerated.
            Fields = GridVM.DataTable.FieldDefinitions.Where(x => !x.isHidden);


            // Before the old grid is replaced, it is detached from the scroll view, its binding
            // context is cleared and bindings are removed from its labels and images. This stops
            // the discarded views from following the view model.
            if (PageGrid != null)
            {
                HostScrollView.Content = null;
                PageGrid.BindingContext = null;
                PageGrid.Children.ForEach(v =>
                {

                    switch (v)
                    {
                        case Label _:
                            v.RemoveBinding(Label.TextProperty);
                            break;
                        case FFImageLoading.Forms.CachedImage _:
                            v.RemoveBinding(FFImageLoading.Forms.CachedImage.SourceProperty);
                            break;
                        case Image _:
                            v.RemoveBinding(Image.SourceProperty);
                            break;
                    }

                });

                PageGrid = null;
            }


            PageGrid = GetDataRecordBindableGridView(Fields);

            HostScrollView.Content = PageGrid;

        }

        /// <summary>
        /// Column 0 is sized to the widest caption, and column 1 takes the remaining width for
        /// values. Each field adds one auto-height row.
        /// </summary>
        private Grid GetDataRecordBindableGridView(IEnumerable<sDCol> Fields)
        {

            var g = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });




            var Row = 0;

            foreach (var field in Fields)
            {


                var l = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold,
                    Text = field.PubName
                };


                // For a field with SysName "Price", this gives "DataTable.SelectedRecord[Price]".
                // The path is resolved against the binding context the grid inherits once it is
                // placed in HostScrollView.
                var path = $"DataTable.SelectedRecord[{field.SysName}]";

                View w;
                // Fields whose Proto starts with "isimage" get an image view whose Source is the
                // field value. Caching is off, so each record's image is loaded again.
                if (field.Proto != null && field.Proto.StartsWith("isimage"))
                {
                    var im = new FFImageLoading.Forms.CachedImage
                    {
                        Aspect = Aspect.AspectFit,
                        CacheType = FFImageLoading.Cache.CacheType.None
                    };

                    w = im;

                    w.VerticalOptions = LayoutOptions.Fill;
                    w.HorizontalOptions = LayoutOptions.Fill;

                    var ip = new Binding(path)
                    {
                        Mode = BindingMode.OneWay,
                        TargetNullValue = null,
                        FallbackValue = null

                    };

                    im.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, ip);


                }
                else
                {


                    // A Boolean field gets a disabled three-state checkbox only when
                    // App.IsNotAndroidOrHigherThanKitKat holds, so a null value can appear as
                    // indeterminate. Every other case falls through to a text label.
                    if (field.DType == enDataType.Boolean && App.IsNotAndroidOrHigherThanKitKat)
                    {
                        SfCheckBox cb = new SfCheckBox { IsThreeState = true, IsEnabled = false, HeightRequest = 30, WidthRequest=30, HorizontalTextAlignment = TextAlignment.Start };
                        w = cb;
                        w.SetBinding(ToggleButton.IsCheckedProperty, path);
                        
                    }
                    else
                    {
                        var lv = new Label
                        {
                            HorizontalTextAlignment = TextAlignment.Start,
                            HorizontalOptions=LayoutOptions.StartAndExpand, LineBreakMode=LineBreakMode.WordWrap
                        };
                        w = lv;

                        // The string converter is chosen by the field's data type, so the same
                        // binding path is formatted per type.
                        var bt = Common.Converters.ConvertHelper.GetToStringConverter(field.DType);

                        w.SetBinding(Label.TextProperty, path, BindingMode.Default, bt);

                    }

                    w.VerticalOptions = LayoutOptions.Center;
                    w.HorizontalOptions = LayoutOptions.StartAndExpand;
                }

                l.VerticalOptions = LayoutOptions.Center;
                l.HorizontalOptions = LayoutOptions.End;

               
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                g.Children.Add(l, 0, Row);
                g.Children.Add(w, 1, Row);

                // Picks the actions attached to this column but leaves out the currently selected
                // action. When no action is selected, each ID is compared with null.
                var fieldActions = GridVM.DataTable.DatasetActions.Where(a => a.AtColumn == field.SysName && a.ID != GridVM.SelectedAction?.ID);

                StackLayout sl = GetActionsStack(fieldActions);
                if (sl != null)
                {
                    // The action stack shares column 1 of the same row with the value view. Its
                    // EndAndExpand option pushes it to the right edge, over the value's cell.
                    g.Children.Add(sl, 1, Row);
                }

                Row += 1;
            }

            return g;


        }



        /// <summary>
        /// Returns null when there are no actions, so callers can skip adding anything. Actions
        /// with an Image become image buttons, and the others become text buttons wrapped in a
        /// Frame. Each button binds its command by name to ExecuteActionOnSelectedRecordCommand on
        /// the inherited binding context and passes the action itself as the parameter.
        /// </summary>
        private StackLayout GetActionsStack(IEnumerable<sAction> fieldActions)
        {
            StackLayout sl = null;

            if (fieldActions.Any())
            {
                var fsl = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2,
                    Padding = 0,
                    Margin = 0,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                };

                foreach (var act in fieldActions)
                {
                    if (act.Image != null)
                    {
                        var but = new ImageButton { Source = act.Image, Aspect = Aspect.AspectFit, HeightRequest = 38, WidthRequest = 38 };
                        but.BorderWidth = 0;
                        but.CornerRadius = 6;
                        but.BackgroundColor = Color.LightSlateGray;
                        but.BorderColor = Color.LightSlateGray;
                        but.HorizontalOptions = LayoutOptions.Center;
                        but.VerticalOptions = LayoutOptions.Center;
                        but.Padding = new Thickness(0, 0);
                        but.Margin = new Thickness(1, 0);
                        but.SetBinding(ImageButton.CommandProperty, $"ExecuteActionOnSelectedRecordCommand");
                        but.CommandParameter = act;

                        if (act.AtColumn != null)
                        {
                            // The button is visible only while the selected record's value in the
                            // action's column is not null. It hides and shows again as the
                            // selection changes.
                            but.SetBinding(IsVisibleProperty, $"DataTable.SelectedRecord[{act.AtColumn}]", BindingMode.OneWay, new IsNotNullConverter());
                        }

                        fsl.Children.Add(but);
                    }
                    else
                    {
                        // The label is ShortName, falling back to Name when ShortName is null,
                        // empty or whitespace.
                        var but = new Button { Text = string.IsNullOrWhiteSpace(act.ShortName) ? act.Name : act.ShortName, TextColor = Color.Blue, HeightRequest = 36 };
                        but.Margin = 0;
                        but.Padding = 0;
                        but.HorizontalOptions = LayoutOptions.Center;
                        but.VerticalOptions = LayoutOptions.Center;
                        but.BackgroundColor = Color.Transparent;
                        but.BorderColor = Color.Transparent;
                        but.SetBinding(Button.CommandProperty, $"ExecuteActionOnSelectedRecordCommand");
                        but.CommandParameter = act;

                        var frame = new Frame { Content = but, BackgroundColor = Color.LightSlateGray, BorderColor = Color.LightSlateGray, CornerRadius = 6, Padding = new Thickness(0, 0), Margin = new Thickness(1, 0) };
                        fsl.Children.Add(frame);
                        if (act.AtColumn != null)
                        {
                            // Visibility is bound on the frame rather than the button, so the
                            // frame's background and border disappear too.
                            frame.SetBinding(IsVisibleProperty, $"DataTable.SelectedRecord[{act.AtColumn}]", BindingMode.OneWay, new IsNotNullConverter());
                        }


                    }
                }

                sl = fsl;
            }

            return sl;
        }

        /// <summary>
        /// Collects the actions marked InRow, again leaving out the selected one. The frame is
        /// hidden when there are none, so an empty panel is never shown.
        /// </summary>
        private void CreateRowActionsPanel()
        {
            var fsl = GetActionsStack(GridVM.DataTable.DatasetActions.Where(a => a.ARender == enActionRender.InRow && a.ID != GridVM.SelectedAction?.ID));

            if (fsl != null)
            {
                fsl.FlowDirection = FlowDirection.LeftToRight;
                fsl.VerticalOptions = LayoutOptions.Center;
                fsl.HorizontalOptions = LayoutOptions.Start;

                fsl.Margin = new Thickness(0, 0, 0, 0);
                fsl.Opacity = 100;
                RowActionsFrame.Content = fsl;
                RowActionsFrame.IsVisible = true;
            }
            else
            {
                RowActionsFrame.IsVisible = false;
            }
        }

        protected override void GridVM_DataLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataLoaded(sender, e);
            // Each data load rebuilds both the field grid and the row actions, so new field
            // definitions and action sets take effect.
            CreateUI();
        }

        /// <summary>
        /// The grid is built first because CreateGridView sets the default SelectedRecord that the
        /// buttons' visibility bindings read.
        /// </summary>
        private void CreateUI()
        {
            CreateGridView();

            CreateRowActionsPanel();

        }



    }
}
