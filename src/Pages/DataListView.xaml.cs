/*
 * Builds the record list's cell layout at runtime from the data table's field definitions, once
 * the data model has loaded. Visible fields marked for the compact view get a card layout with a
 * matching header of field names; if none are marked, each card shows up to 15 visible fields as
 * label/value rows. GridVM_DataModelLoaded must run before GridVM_DataLoaded, because it saves the
 * selected record that the second handler maps onto a row of the newly loaded data and then
 * scrolls to. Tapping a record in either list control opens its row actions through the view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;

using OBRIRIO.WEB.Shared.Models;
using OBRIRIO.TCP.Shared.Enums;
using Beltetro.Common;
using Beltetro.Common.Converters;
using Beltetro.Views;
using FFImageLoading.Forms;

namespace Beltetro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DataListPage : GridPage
	{
        /// <summary>
        /// Raises a property change on each set, so bindings to it update when the layout choice
        /// changes.
        /// </summary>
        public bool UsingCompactFields { get { return _usingCompactFields; } private set { _usingCompactFields = value; OnPropertyChanged(nameof(UsingCompactFields)); } }
        private bool _usingCompactFields;

        public DataListPage ()
		{
			InitializeComponent ();
		}

        // ------------------------------------------------------------------------------------

        private DataRecord TemporarySelectedRecord { get; set; }

        private IEnumerable<sDCol> Fields { get; set; }

        /// <summary>
        /// Runs when field definitions are known, before rows arrive. It picks the fields and
        /// builds the header and the item template.
        /// </summary>
        protected override void GridVM_DataModelLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataModelLoaded(sender, e);

            // Kept until GridVM_DataLoaded can map it onto a row of the loaded data.
            TemporarySelectedRecord = GridVM.DataTable.SelectedRecord;

            // This is a deferred LINQ query, so it is evaluated again on every enumeration,
            // including each time the template builds a cell.
            var Fields = GridVM.DataTable.FieldDefinitions
                .Where(x => !x.isHidden && x.InCompactView);

            // If no visible field is marked compact, the first 15 visible fields in definition
            // order are used with the full layout. For example, 20 visible fields with none marked
            // gives 15 label/value rows.
            if (Fields.Count() == 0)
            {
                Fields = GridVM.DataTable.FieldDefinitions
                    .Where(x => !x.isHidden)
                    .Take(15);
                UsingCompactFields = false;
            }
            else
                UsingCompactFields = true;

            if (UsingCompactFields)
            {
                CompactViewHeaderFrame.Padding = new Thickness(8, 3, 8, 3);
                CompactViewHeaderFrame.Margin = new Thickness(8, 3, 8, 3);
                CompactViewHeaderFrame.CornerRadius = 10;
                CompactViewHeaderFrame.VerticalOptions = LayoutOptions.Fill;
                CompactViewHeaderFrame.HorizontalOptions = LayoutOptions.FillAndExpand;

                CompactViewHeaderFrame.Content = GetDataRecordGridCompactView(Fields, GetCompactHeaderViewForField);

                // The header frame shows only while the list reports it is at its start.
                CompactViewHeaderFrame.SetBinding(IsVisibleProperty, new Binding() { Source = MainList, Mode = BindingMode.OneWay, Path = nameof(MainList.AtStartOfList) });
            }
            else
                CompactViewHeaderFrame.IsVisible = false;

            // The list calls this factory for each cell. Each call builds a new view tree whose
            // Values[...] bindings resolve against that cell's record.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                var ContentView = (UsingCompactFields) ? GetDataRecordGridCompactView(Fields, GetValueViewForField) : GetDataRecordBindableGridView(Fields);

                var dataTemplateFrame = new Frame()
                {
                    Content = ContentView,
                    Padding = new Thickness(8, 3, 8, 3),
                    Margin = new Thickness(8, 3, 8, 3),
                    BorderColor = Color.Gray,
                    CornerRadius = 10,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                return new ViewCell()
                {
                    View = dataTemplateFrame,
                };
            });

            MainList.ItemTemplate = dataTemplate;
        }

        /// <summary>
        /// Uses two equal star columns: a bold, right-aligned field name in column 0 and the value
        /// in column 1, with one Auto row per field. Empty input gives a grid with no rows.
        /// </summary>
        private Grid GetDataRecordBindableGridView(IEnumerable<sDCol> Fields)
        {
            var view = new Grid()
            {
                ColumnSpacing = 10,
                RowSpacing = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            int i = 0;
            foreach (var field in Fields)
            {
                // ------------------------ Label ------------------------
                var viewLabel = new Label()
                {
                    Text = field.PubName,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                };
                // ------------------------ Field ------------------------
                View viewField;
                // A Proto starting with "isimage" marks an image field. It is shown with a
                // CachedImage bound to the record value, with caching turned off. On iOS it gets a
                // fixed 80 height request.
                if (field.Proto != null && field.Proto.StartsWith("isimage"))
                {
                    var imageView = new CachedImage() { Aspect = Aspect.AspectFit, CacheType = FFImageLoading.Cache.CacheType.None, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
                    viewField = imageView;
                    viewField.SetBinding(CachedImage.SourceProperty, $"Values[{field.SysName}]");
                    if (Device.RuntimePlatform == Device.iOS)
                        imageView.HeightRequest = 80;
                    imageView.VerticalOptions = LayoutOptions.Fill;
                    imageView.HorizontalOptions = LayoutOptions.Fill;
                }
                else
                {
                    viewField = GetFieldView(field);
                    viewField.VerticalOptions = LayoutOptions.Center;
                    viewField.HorizontalOptions = LayoutOptions.Start;
                }

                // ------------------------ Grid ------------------------

                view.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                view.Children.Add(viewLabel, 0, i);
                view.Children.Add(viewField, 1, i);
                i++;
            }

            return view;
        }

        /// <summary>
        /// Booleans become a disabled three-state checkbox, but only when
        /// App.IsNotAndroidOrHigherThanKitKat holds. A null or unresolved value shows as unchecked
        /// through TargetNullValue and FallbackValue. Every other case becomes a label whose text
        /// goes through the to-string converter for the field's data type.
        /// </summary>
        private static View GetFieldView(sDCol field)
        {
            View view;
            if (field.DType == enDataType.Boolean  &&  App.IsNotAndroidOrHigherThanKitKat)
            {
                view = new SfCheckBox() { IsThreeState = true, IsEnabled = false, HeightRequest = 30, WidthRequest = 30, HorizontalTextAlignment = TextAlignment.Start };
                view.SetBinding(SfCheckBox.IsCheckedProperty, new Binding($"Values[{field.SysName}]") { FallbackValue = false, TargetNullValue = false });
            }
            else
            {
                view = new Label() { HorizontalTextAlignment = TextAlignment.Start };
                view.SetBinding(Label.TextProperty, $"Values[{field.SysName}]", BindingMode.OneWay, ConvertHelper.GetToStringConverter(field.DType));
            }

            return view;
        }

        // Compact View -------------------------------------

        private Grid GetDataRecordGridCompactView(IEnumerable<sDCol> Fields, GetCompactValueViewFunc GetCompactValueView)
        {
            // Field 0 goes in row 0 as a title, spanning both columns when more fields follow.
            // Later fields are paired: odd indexes go left and align Start, even indexes go right,
            // align End and then advance the row. For example, four fields place index 1 and index
            // 2 in row 1 and index 3 in row 2, column 0.
            var view = new Grid()
            {
                Margin = 2,
                ColumnSpacing = 10,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var fields = Fields.ToArray();

            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // A single field gets just one column, so no span is needed.
            if (fields.Length > 1)
                view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            int gridRow = 0;
            for (int index = 0; index < fields.Length; index++)
            {
                View viewField;

                sDCol field = fields[index];

                viewField = GetCompactValueView(index, field);

                // ---------------------------------------------

                if (index == 0)
                {
                    // With only one field, its row is Star so it fills the card. Otherwise the row
                    // is Auto.
                    view.RowDefinitions.Add(new RowDefinition() { Height = (fields.Length > 1) ? GridLength.Auto : GridLength.Star });

                    view.Children.Add(viewField, 0, 0);
                    if (fields.Length > 1)
                        Grid.SetColumnSpan(viewField, 2);
                    gridRow++;
                }
                else if (index % 2 > 0)
                {
                    viewField.HorizontalOptions = LayoutOptions.Start;
                    view.Children.Add(viewField, 0, gridRow);
                }
                else
                {
                    viewField.HorizontalOptions = LayoutOptions.End;
                    view.Children.Add(viewField, 1, gridRow);
                    gridRow++;
                    view.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
            }

            return view;
        }

        /// <summary>
        /// Builds the value view for one compact cell. Image fields are handled as in the full
        /// layout. Otherwise GetFieldView is used, and the order 0 label is bold and medium-sized
        /// to act as the card title.
        /// </summary>
        private View GetValueViewForField(int order, sDCol field)
        {
            View viewField;
            if (field.Proto != null && field.Proto.StartsWith("isimage"))
            {
                var imageView = new CachedImage() { Aspect = Aspect.AspectFit, CacheType = FFImageLoading.Cache.CacheType.None, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
                viewField = imageView;
                if (Device.RuntimePlatform == Device.iOS)
                    viewField.HeightRequest = 80;
                viewField.VerticalOptions = LayoutOptions.Fill;
                viewField.HorizontalOptions = LayoutOptions.Fill;
                viewField.SetBinding(CachedImage.SourceProperty, $"Values[{field.SysName}]");
            }
            else
            {
                viewField = GetFieldView(field);

                if (viewField is Label LabelField && order == 0)
                {
                    LabelField.FontAttributes = FontAttributes.Bold;
                    LabelField.FontSize = Device.GetNamedSize(NamedSize.Medium, LabelField);
                }

                viewField.VerticalOptions = LayoutOptions.Center;
                viewField.HorizontalOptions = LayoutOptions.Start;
            }

            return viewField;
        }

        /// <summary>
        /// Builds the header counterpart of GetValueViewForField. It puts field names in the same
        /// grid positions, so the header frame mirrors the cell layout below it, and order 0 gets
        /// the same bold medium style.
        /// </summary>
        private View GetCompactHeaderViewForField(int order, sDCol field)
        {
            View viewField;
            var viewLabel = new Label()
            {
                Text = field.PubName,
                HorizontalTextAlignment = TextAlignment.Start
            };

            if (order == 0)
            {
                viewLabel.FontAttributes = FontAttributes.Bold;
                viewLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, viewLabel);
            }

            viewField = viewLabel;
            viewField.VerticalOptions = LayoutOptions.Center;
            viewField.HorizontalOptions = LayoutOptions.Start;

            return viewField;
        }

        /// <summary>
        /// Runs after rows load. It binds the list to the table's data source, restores the
        /// selection saved in GridVM_DataModelLoaded, and centers the selected row without
        /// animation.
        /// </summary>
        protected override void GridVM_DataLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataLoaded(sender, e);

            MainList.SetBinding(ListView.ItemsSourceProperty, "DataTable.DataSource");

            if (TemporarySelectedRecord != null)
            {
                try
                {
                    // DataTable SelectedRecord is only valid for DataModel where data was loaded
                    GridVM.DataTable.SelectedRecord = GridVM.DataTable.GetRowFromRecord(TemporarySelectedRecord);
                }
                finally
                {
                    // The finally clears the saved record even if the row lookup throws, so a
                    // later load cannot map a stale record. The exception still propagates.
                    TemporarySelectedRecord = null;
                }
            }
            
            // This also covers a selection made while loading when no record was saved.
            if (GridVM.DataTable.SelectedRecord != null)
                MainList.ScrollTo(GridVM.DataTable.SelectedRecord, ScrollToPosition.Center, false);
        }

        /// <summary>
        /// Lets GetDataRecordGridCompactView share one layout between the header, which shows
        /// names, and the cells, which show values.
        /// </summary>
        private delegate View GetCompactValueViewFunc(int order, sDCol field);

        /// <summary>
        /// Open ActionPage for DataRecord
        /// </summary>
        /// <param name="sender">EventHandler param</param>
        /// <param name="e">EventHandler param</param>
        private async void MainList_ItemTappedStd(object sender, ItemTappedEventArgs e)
        {
            // Items that are not DataRecord are ignored. This handler takes the standard
            // Xamarin.Forms tap arguments.
            if (e.Item is DataRecord data)
                await GridVM.OpenRowActions(data);
        }

        /// <summary>
        /// Open ActionPage for DataRecord
        /// </summary>
        /// <param name="sender">EventHandler param</param>
        /// <param name="e">EventHandler param</param>
        private async void MainList_ItemTappedSf(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Does the same for the Syncfusion list's tap arguments, which carry the item in
            // ItemData.
            if (e.ItemData is DataRecord data)
                await GridVM.OpenRowActions(data);
        }
    }
}
