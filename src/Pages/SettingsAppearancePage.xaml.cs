/*
 * A settings page whose theme picker and three switches bind to the shared
 * App.ViewModel.CurrentSettings object. It also reports each appearance and disappearance to
 * App.TrackEvent.
 */
namespace Beltetro.Pages
{
	using System.Collections.Generic;
	using System.Reflection;
	using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;
	using Rg.Plugins.Popup.Pages;
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\SettingsAppearancePage.xaml")]
	public class SettingsAppearancePage : global::Xamarin.Forms.ContentPage
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Beltetro.Views.EnumBindablePicker<global::Beltetro.Models.VisualThemeEnum> ThemePicker;
        public SettingsAppearancePage ()
		{
			InitializeComponent ();
            // The bindings made in InitializeComponent have no source of their own, so their paths
            // (VisualTheme, GridShowFilter, ShowListForGridData, RichDashboardItems) resolve
            // against this settings object.
            this.BindingContext = (App.ViewModel.CurrentSettings);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The event name is built from the runtime type, e.g.
            // "Application.SettingsAppearancePage.Appearing".
            App.TrackEvent("Application." + this.GetType().Name + ".Appearing");
        }

        protected override void OnDisappearing()
        {
            App.TrackEvent("Application." + this.GetType().Name + ".Disappearing");
            base.OnDisappearing();
        }

        /// <summary>
        /// The grid has nine auto-height rows and columns of 5, 10, auto and auto. Headers span
        /// columns 1–2, labels sit in column 2, and controls sit in column 3. Rows 0 and 8 and
        /// column 0 stay empty as spacing.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void InitializeComponent() {
			if (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null && global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(global::Beltetro.Pages.SettingsAppearancePage).GetTypeInfo().Assembly.GetName(), "Pages/SettingsAppearancePage.xaml") != null) {
				__InitComponentRuntime();
				return;
			}
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null) {
				__InitComponentRuntime();
				return;
			}
			global::Xamarin.Forms.RowDefinition __rowdef0 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef1 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef2 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef3 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef4 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef5 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef6 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef7 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.RowDefinition __rowdef8 = new global::Xamarin.Forms.RowDefinition();
			global::Xamarin.Forms.ColumnDefinition __coldef0 = new global::Xamarin.Forms.ColumnDefinition();
			global::Xamarin.Forms.ColumnDefinition __coldef1 = new global::Xamarin.Forms.ColumnDefinition();
			global::Xamarin.Forms.ColumnDefinition __coldef2 = new global::Xamarin.Forms.ColumnDefinition();
			global::Xamarin.Forms.ColumnDefinition __coldef3 = new global::Xamarin.Forms.ColumnDefinition();
			global::Xamarin.Forms.Label __label0 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Label __label1 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Xaml.BindingExtension __binding0 = new global::Xamarin.Forms.Xaml.BindingExtension();
			global::Beltetro.Views.EnumBindablePicker<global::Beltetro.Models.VisualThemeEnum> __enumbindablepicker0 = new global::Beltetro.Views.EnumBindablePicker<global::Beltetro.Models.VisualThemeEnum>();
			global::Xamarin.Forms.Label __label2 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Label __label3 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Xaml.BindingExtension __binding1 = new global::Xamarin.Forms.Xaml.BindingExtension();
			global::Xamarin.Forms.Switch __switch0 = new global::Xamarin.Forms.Switch();
			global::Xamarin.Forms.Label __label4 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Xaml.BindingExtension __binding2 = new global::Xamarin.Forms.Xaml.BindingExtension();
			global::Xamarin.Forms.Switch __switch1 = new global::Xamarin.Forms.Switch();
			global::Xamarin.Forms.Label __label5 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Label __label6 = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Xaml.BindingExtension __binding3 = new global::Xamarin.Forms.Xaml.BindingExtension();
			global::Xamarin.Forms.Switch __switch2 = new global::Xamarin.Forms.Switch();
			global::Xamarin.Forms.Grid __grid0 = new global::Xamarin.Forms.Grid();
			global::Xamarin.Forms.ScrollView __scrollview0 = new global::Xamarin.Forms.ScrollView();
			global::Beltetro.Pages.SettingsAppearancePage @this = this; global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope); 
			nameScope.RegisterName ("ThemePicker", __enumbindablepicker0);
			if (__enumbindablepicker0.StyleId == null)
				__enumbindablepicker0.StyleId = "ThemePicker";
			this.ThemePicker = __enumbindablepicker0;
			this.SetValue(global::Xamarin.Forms.Page.TitleProperty, "Appearance");
			__scrollview0.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0));
			__scrollview0.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0));
			__scrollview0.SetValue(global::Xamarin.Forms.ScrollView.OrientationProperty, global::Xamarin.Forms.ScrollOrientation.Vertical);
			__grid0.SetValue(global::Xamarin.Forms.Grid.ColumnSpacingProperty, 10.0);
			__rowdef0.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef0);
			__rowdef1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef1);
			__rowdef2.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef2);
			__rowdef3.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef3);
			__rowdef4.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef4);
			__rowdef5.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef5);
			__rowdef6.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef6);
			__rowdef7.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef7);
			__rowdef8.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.RowDefinitions.Add(__rowdef8);
			__coldef0.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("5"));
			__grid0.ColumnDefinitions.Add(__coldef0);
			__coldef1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("10"));
			__grid0.ColumnDefinitions.Add(__coldef1);
			__coldef2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.ColumnDefinitions.Add(__coldef2);
			__coldef3.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
			__grid0.ColumnDefinitions.Add(__coldef3);
			__label0.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
			__label0.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
			__label0.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
			__label0.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Header", };
			__label0.SetValue(global::Xamarin.Forms.Label.TextProperty, "Theme");
			__grid0.Children.Add(__label0);
			__label1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
			__label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
			__label1.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__label1.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Subheader", };
			__label1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
			__label1.SetValue(global::Xamarin.Forms.Label.TextProperty, "Selected theme:");
			__grid0.Children.Add(__label1);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
			__binding0.Path = "VisualTheme";
			__enumbindablepicker0.SetBinding(global::Beltetro.Views.EnumBindablePicker<global::Beltetro.Models.VisualThemeEnum>.SelectedItemProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding0).ProvideValue(null));
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.Picker.TextColorProperty, global::Xamarin.Forms.Color.Gray);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.VisualElement.MinimumWidthRequestProperty, 100.0);
			__enumbindablepicker0.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 100.0);
			__grid0.Children.Add(__enumbindablepicker0);
			__label2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
			__label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
			__label2.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
			__label2.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Header", };
			__label2.SetValue(global::Xamarin.Forms.Label.TextProperty, "Grid");
			__grid0.Children.Add(__label2);
			__label3.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
			__label3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
			__label3.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__label3.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Subheader", };
			__label3.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
			__label3.SetValue(global::Xamarin.Forms.Label.TextProperty, "Show paging/fulltext");
			__grid0.Children.Add(__label3);
			__switch0.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
			__switch0.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
			__switch0.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__binding1.Path = "GridShowFilter";
			__switch0.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding1).ProvideValue(null));
			__grid0.Children.Add(__switch0);
			__label4.SetValue(global::Xamarin.Forms.Grid.RowProperty, 5);
			__label4.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
			__label4.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__label4.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Subheader", };
			__label4.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
			__label4.SetValue(global::Xamarin.Forms.Label.TextProperty, "Show list instead of table");
			__grid0.Children.Add(__label4);
			__switch1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 5);
			__switch1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
			__switch1.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__binding2.Path = "ShowListForGridData";
			__switch1.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding2).ProvideValue(null));
			__grid0.Children.Add(__switch1);
			__label5.SetValue(global::Xamarin.Forms.Grid.RowProperty, 6);
			__label5.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
			__label5.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
			__label5.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Header", };
			__label5.SetValue(global::Xamarin.Forms.Label.TextProperty, "Dashboard");
			__grid0.Children.Add(__label5);
			__label6.SetValue(global::Xamarin.Forms.Grid.RowProperty, 7);
			__label6.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
			__label6.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__label6.StyleClass = new global::System.Collections.Generic.List<string>(1) { "Subheader", };
			__label6.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
			__label6.SetValue(global::Xamarin.Forms.Label.TextProperty, "Better looking dashboard");
			__grid0.Children.Add(__label6);
			__switch2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 7);
			__switch2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
			__switch2.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			__binding3.Path = "RichDashboardItems";
			__switch2.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding3).ProvideValue(null));
			__grid0.Children.Add(__switch2);
			__scrollview0.Content = __grid0;
			this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __scrollview0);
		}
		/// <summary>
		/// On the runtime path the picker field is looked up by its XAML name.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void __InitComponentRuntime() {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Beltetro.Pages.SettingsAppearancePage));
			this.ThemePicker = this.FindByName<global::Beltetro.Views.EnumBindablePicker<global::Beltetro.Models.VisualThemeEnum>>("ThemePicker");
		}
	}
}
