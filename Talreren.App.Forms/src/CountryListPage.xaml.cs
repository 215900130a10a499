/*
 * Lets the user choose countries from CountryFlagService's list in a modal page, loading the
 * current choice from LocalSettings and saving it back there as comma-joined ISO codes. The
 * constructor keeps the page in a static field, builds the view models and binds the page to
 * itself. Update refreshes the SelectedCountries flag string. Cancel asks before discarding
 * changes, while Validate requires a selection, saves it, closes the page and sends
 * EditCountryListMessage.
 */
using System;
using System.Linq;
using Talreren.App.Core.CountryFlag;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CountryListPage : ContentPage
	{
		public static CountryListPage instance = null;
		public const string EditCountryListMessage = "EditCountryList";

		public CountryListPage()
		{
			instance = this;
			InitializeComponent();
			this.SelectCountryLabel.Text = AppResources.SelectAtLeastOneCountry;
			LoadCountries();
			// Set after LoadCountries so bindings see the filled Countries array.
			BindingContext = this;
		}

		public CountryVm[] Countries { get; set; }

		public string SelectedCountries
		{
			get
			{
				if (Countries != null)
				{
					return string.Join(",", Countries.Where(x => x.IsSelected).Select(x => x.Flag));
				}
				return string.Empty;
			}
		}

		public void Update()
		{
			this.OnPropertyChanged(nameof(SelectedCountries));
		}

		private void LoadCountries()
		{
			Countries = CountryFlagService.Countries.Select(x => new CountryVm
			{
				Iso = x.iso,
				Name = x.name,
				Unicode = x.unicode,
				Flag = x.flag
			}).ToArray();

			// A stored "FR,DE" splits into ["FR","DE"], and each country is ticked only on an
			// exact Iso match.
			var selected = LocalSettings.SelectedCountries.Split(',');
			foreach (var country in Countries)
			{
				country.IsSelected = selected.Contains(country.Iso);
			}
		}

		private async void CancelButton_Clicked(object sender, EventArgs e)
		{
			// Compares in Countries order, so the same set stored in another order also counts as
			// changed.
			var changed = string.Join(",", Countries.Where(x => x.IsSelected).Select(x => x.Iso)) != LocalSettings.SelectedCountries;
			if (changed)
			{
				// Answering Yes turns changed to false, letting the pop run, while No keeps the
				// page open.
				changed = !await DisplayAlert(AppResources.Warning, AppResources.ConfirmDiscard, AppResources.Yes, AppResources.No);
			}
			if (changed) { return; }
			await this.Navigation.PopModalAsync();
		}

		private void ValidateButton_Clicked(object sender, EventArgs e)
		{
			if (Countries.Count(x => x.IsSelected) < 1)
			{
				DisplayAlert(string.Empty, AppResources.SelectAtLeastOneCountry, AppResources.Ok);
				return;
			}
			LocalSettings.SelectedCountries = string.Join(",", Countries.Where(x => x.IsSelected).Select(x => x.Iso));
			this.Navigation.PopModalAsync();
			MessagingCenter.Send(this, EditCountryListMessage);
		}
	}
}
