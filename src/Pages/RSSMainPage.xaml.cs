/*
 * A tabbed page that, the first time it appears, reloads the feed view models through
 * App.ViewModel and builds one RSSFeedPage tab per feed, or shows an alert if the reload reports
 * an error. The constructor loads the XAML and adds a toolbar home item. OnAppearing uses _first
 * so that later appearances keep the tabs already built.
 */
namespace Beltetro.Pages
{
	using System;
	using System.Reflection;
	using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;
	using Rg.Plugins.Popup.Pages;
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\RSSMainPage.xaml")]
	public class RSSMainPage : global::Xamarin.Forms.TabbedPage
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Xamarin.Forms.TabbedPage mainPage;
		public RSSMainPage ()
		{
			this.InitializeComponent ();
			Common.ActionExecutor.CreateToolbarHomeItem(this);
		}		
		
		/// <summary>
		/// Cleared after both success and error, so a failed load is not retried on later
		/// appearances.
		/// </summary>
		private bool _first = true;
		protected async override void OnAppearing()
		{
			if (_first)
			{
				this.Children.Clear();
				App.ViewModel.CurrentSettings.Changed = false;
				await App.ViewModel.ReloadRSSViewModel();
				// Only an empty message counts as success; null also fails this test and leads to
				// the alert.
				if (App.ViewModel.ErrorMessage == "")
				{
					foreach (var rssViewModel in App.ViewModel.RSSViewModels)
					{
						Children.Add(new RSSFeedPage { Title = rssViewModel.ObririoRssItem.Name, RSSFeedVM = rssViewModel });		
					}		
				}
				else
				{
					await DisplayAlert("Error", App.ViewModel.ErrorMessage, "OK");	
				}
				
				_first = false;
			}
			base.OnAppearing();
		}

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void InitializeComponent() {
			if (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null && global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(global::Beltetro.Pages.RSSMainPage).GetTypeInfo().Assembly.GetName(), "Pages/RSSMainPage.xaml") != null) {
				__InitComponentRuntime();
				return;
			}
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null) {
				__InitComponentRuntime();
				return;
			}
			global::Xamarin.Forms.TabbedPage @this = this; global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope); 
			nameScope.RegisterName ("mainPage", @this);
			if (@this.StyleId == null)
				@this.StyleId = "mainPage";
			this.mainPage = @this;
			this.SetValue(global::Xamarin.Forms.Page.TitleProperty, "OBRIRIO One");
		}
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void __InitComponentRuntime() {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Beltetro.Pages.RSSMainPage));
			this.mainPage = this.FindByName<global::Xamarin.Forms.TabbedPage>("mainPage");
		}
	}
}
