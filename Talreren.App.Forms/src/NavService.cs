/*
 * Implements the navigation service registered with DependencyService, mapping view model types
 * and enum values to Forms pages. Page lookups scan this assembly for the first type deriving from
 * BaseContentPage<T>, and state is loaded into the new page's view model before it is pushed onto
 * the caller's navigation stack. Methods taking an IPage cast it to Page, so it must be one.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Talreren.App.Forms.Common.Layouts;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.NavService))]
namespace Talreren.App.Forms
{
	public class NavService : INavService
	{
		public void SetMainPage(string username = null)
		{
			App.Current.SetMainPage(username);
		}

		public Task PushAsync<T>(IPage fromPage, LoadStateEventArgs args) where T : TalrerenPageViewModelBase
		{
			var type = typeof(NavService).Assembly.GetTypes().FirstOrDefault(x => typeof(BaseContentPage<T>).IsAssignableFrom(x));
			if (type == null)
				throw new Exception();

			if (TalrerenInfo.MainPageLayout == MainPageLayout.Shell)
			{
				// Under Shell, the route is the page type's name, with the args serialized to JSON
				// and URI-escaped into the args query value.
				return Shell.Current.GoToAsync($"{type.Name}?args={Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(args))}", true);
			}
			else
			{
				// Needs a public parameterless constructor; unlike PushModalAsync, OnShow is not
				// called here.
				var page = Activator.CreateInstance(type) as BaseContentPage<T>;
				page.ViewModel.LoadState(args);
				return ((Page)fromPage).Navigation.PushAsync(page);
			}
		}

		public Task PushModalAsync<T>(IPage fromPage, LoadStateEventArgs args) where T : TalrerenPageViewModelBase
		{
			var type = typeof(NavService).Assembly.GetTypes().FirstOrDefault(x => typeof(BaseContentPage<T>).IsAssignableFrom(x));
			if (type == null)
				throw new Exception();

			var page = Activator.CreateInstance(type) as BaseContentPage<T>;
			page.ViewModel.LoadState(args);
			page.ViewModel.OnShow();
			// The page is wrapped in its own navigation stack so it can push further pages while
			// modal.
			return ((Page)fromPage).Navigation.PushModalAsync(new CustomNavigationPage(page));
		}

		/// <summary>
		/// args is only passed to ImagePage; an unlisted value throws.
		/// </summary>
		public Task PushPopupAsync(IPage fromPage, EPopupPage epage, string args = null)
		{
			Rg.Plugins.Popup.Pages.PopupPage page;
			switch (epage)
			{
				case EPopupPage.ImagePage:
					page = new ImagePage(args);
					break;
				case EPopupPage.AdvancedSettingsPage:
					page = new AdvancedSettingsPage();
					break;
				case EPopupPage.AboutPage:
					page = new AboutPage();
					break;
				default: throw new Exception();
			}

			return ((Page)fromPage).Navigation.PushPopupAsync(page);
		}

		public void Refresh(IPage fromPage, TalrerenTab tab, LoadStateEventArgs param)
		{
			App.Current.RootPage.Refresh((Page)fromPage, tab, param);
		}

		public Task PushModalAsync(IPage fromPage, EModalPage eModalPage)
		{
			switch (eModalPage)
			{
				case EModalPage.UiLanguagesPage:
					return ((Page)fromPage).Navigation.PushModalAsync(new CustomNavigationPage(new UiLanguagesPage()));
				case EModalPage.UploadImageSizePage:
					return ((Page)fromPage).Navigation.PushModalAsync(new CustomNavigationPage(new UploadImageSizePage()));
			}
			throw new Exception();
		}
	}
}
