/*
 * Builds the app's root tab bar and switches between its tabs on request. The constructor adds one
 * navigation stack per section, with the home and map tabs depending on the app config, then
 * creates the view model and shows the first tab. Refresh and ShowMindmap load state into the
 * target tab's root view model before selecting it, and pop stacks back to their roots. Each tab's
 * root page is cast to TabPageBase, so every child must wrap one.
 */
using System;
using System.Threading.Tasks;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common.Layouts;
using Talreren.App.Forms.Specifics;
using Talreren.App.Forms.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage, IPage, IRootPage
	{
		public MainPageViewModel viewModel;
		/// <summary>
		/// Kept so GetPart and ShowMindmap can select tabs by section; home and map stay null when
		/// the config leaves those tabs out.
		/// </summary>
		private readonly Page HomeNavPage;
		private readonly Page MindmapNavPage;
		private readonly Page GeoNavPage;
		private readonly Page FavNavPage;

		public MainPage()
		{
			Visual = VisualMarker.Material; // THEME

			InitializeComponent();
			AndroidSpecifics.OnAndroid(this);
			WindowsSpecifics.OnWindows(this);

			SelectedTabColor = Color.FromRgba(240, 110, 48, 255);
			if (Device.RuntimePlatform == Device.WPF)
			{
				BarTextColor = Color.Black; // Apparently works but have to do it for each page developer windows 10.0.17763.0
			}

			// A missing config service reads as false, so the tab is then left out.
			if (DependencyService.Get<ITalrerenAppConfig>()?.HasHomePage ?? false)
			{
				Children.Add(HomeNavPage = new CustomNavigationPage(new ShortcutListPage())
				{
					Title = Core.Resx.AppResources.HomeBarButtonText,
					IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🏠" } : (ImageSource)"home.png"
				});
			}
			Children.Add(MindmapNavPage = new CustomNavigationPage(new MindMapPage())
			{
				Title = Core.Resx.AppResources.MindMapButtonText,
				IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🌲" } : (ImageSource)"mindmap.png"
			});
			if (DependencyService.Get<ITalrerenAppConfig>()?.HasCartography ?? false)
			{
				Children.Add(GeoNavPage = new CustomNavigationPage(new GeolocationPage())
				{
					Title = Core.Resx.AppResources.GeolocationButtonText,
					IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "📌" } : (ImageSource)"geolocation.png"
				});
			}
			Children.Add(FavNavPage = new CustomNavigationPage(new FavoritesPage())
			{
				Title = Core.Resx.AppResources.FavoritesButtonText,
				IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "❤️" } : (ImageSource)"favorites.png"
			});
			Children.Add(new CustomNavigationPage(new SearchPage())
			{
				Title = Core.Resx.AppResources.FindButtonLabel,
				IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🔎" } : (ImageSource)"search.png"
			});
			// The command pops whichever tab is selected when it runs, not necessarily the page it
			// is attached to; the cast holds because every child added above is a
			// CustomNavigationPage.
			foreach (var page in Children)
			{
				((CustomNavigationPage)page).Command = new Command(async () =>
				{
					await CurrentPage.Navigation.PopToRootAsync();
				});
			}
			viewModel = new MainPageViewModel() { Page = this };
			BindingContext = viewModel;
			// The tab selected after the additions (home if present, otherwise the mind map) gets
			// OnShow here, since the change handler is attached only afterwards.
			viewModel.LoadState(null);
			((TabPageBase)((NavigationPage)CurrentPage).RootPage).ViewModel.OnShow();

			CurrentPageChanged += MainPage_CurrentPageChanged;
		}

		private async void MainPage_CurrentPageChanged(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.WPF)
			{
				foreach (var page in Children)
				{
				}
			}
		}

		/// <summary>
		/// State is loaded into the target's root view model first. If that tab is already
		/// selected, its stack is popped and OnShow rerun; otherwise the tab is switched and, after
		/// the delay, the caller's stack is popped. Being async void, callers can't await it.
		/// </summary>
		public async void Refresh(Page fromPage, TalrerenTab tab, LoadStateEventArgs args)
		{
			var toPage = GetPart(tab);
			((TabPageBase)((NavigationPage)toPage).RootPage).ViewModel.LoadState(args);
			if (CurrentPage == toPage)
			{
				await CurrentPage.Navigation.PopToRootAsync();
				await ((TabPageBase)((NavigationPage)CurrentPage).RootPage).ViewModel.OnShow();
			}
			else
			{
				CurrentPage = toPage;
				await Task.Delay(500); // Handmade animation time
				if (fromPage != null)
					await fromPage.Navigation.PopToRootAsync();
			}
		}

		/// <summary>
		/// Same flow as Refresh, with the mind map tab fixed and the uid wrapped in an anonymous
		/// object; the previous page is captured before CurrentPage changes so its stack, not the
		/// mind map's, is popped.
		/// </summary>
		public async void ShowMindmap(string uid)
		{
			var toPage = MindmapNavPage;
			((TabPageBase)((NavigationPage)toPage).RootPage).ViewModel.LoadState(new LoadStateEventArgs(new { uid }));
			if (CurrentPage == toPage)
			{
				await CurrentPage.Navigation.PopToRootAsync();
				await ((TabPageBase)((NavigationPage)CurrentPage).RootPage).ViewModel.OnShow();
			}
			else
			{
				var fromPage = CurrentPage;
				CurrentPage = toPage;
				await Task.Delay(500); // Handmade animation time
				await fromPage.Navigation.PopToRootAsync();
			}
		}

		/// <summary>
		/// Mindmap, Geolocation and Favorites map to their stacks; every other value falls back to
		/// the home stack.
		/// </summary>
		private Page GetPart(TalrerenTab tab)
		{
			switch (tab)
			{
				case TalrerenTab.Mindmap:
					return MindmapNavPage;
				case TalrerenTab.Geolocation:
					return GeoNavPage;
				case TalrerenTab.Favorites:
					return FavNavPage;
				default:
					return HomeNavPage;
			}
		}

		/// <summary>
		/// Explicit IPage members forward to the Page dialog methods so callers holding only an
		/// IPage reach them.
		/// </summary>
		Task<string> IPage.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons) => DisplayActionSheet(title, cancel, destruction, buttons);

		Task IPage.DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, cancel);

		Task<bool> IPage.DisplayAlert(string title, string message, string accept, string cancel) => DisplayAlert(title, message, accept, cancel);
	}
}
