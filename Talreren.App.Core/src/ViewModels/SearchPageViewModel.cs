using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using System.Windows.Input;
using Xamarin.Forms;
using Talreren.App.Core.Resx;
using System.Globalization;
using Talreren.App.Core.CountryFlag;
using Talreren.App.Core.PlatformSpecific;
using static Talreren.App.Core.PlatformSpecific.AllServices;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Represents the search page view model.
    /// </summary>
    public class SearchPageViewModel: TabPageViewModelBase
    {
        /// <summary>
        /// Distinct keeps first-seen order, which the filter index relies on to map tabs to type
        /// names.
        /// </summary>
        private IEnumerable<string> TypeNames => entities.Select(e => e.EntityTypePluralName).Distinct();

        /// <summary>
        /// The one unfiltered collection to rule them all.
        /// Contains all entities, unfiltered.
        /// </summary>
        private List<EntityViewModel> entities = new List<EntityViewModel>();

        /// <summary>
        /// Contains exposed entities (filtered)
        /// </summary>
        public ObservableRangeCollection<EntityViewModel> Entities { get; private set; } = new ObservableRangeCollection<EntityViewModel>();

        private DataContainer model; // The search results model

        public override void LoadState(LoadStateEventArgs args)
        {
            base.LoadState(args);
            LoadCountries();

            // Shows the last search results again when the page is rebuilt, without searching
            // again.
            if (MainService.LastSearchResult != null)
            {
                LoadResults(MainService.LastSearchResult);
            }
        }

        private string _query;
        /// <summary>
        /// The search query.
        /// </summary>
        public string Query
        {
            get => _query;
            set
            {
                _query = value;
                RaisePropertyChanged(nameof(Query));
            }
        }

        /// <summary>
        /// Human readable list of current entity types 
        /// </summary>
        public IEnumerable<string> Filters
        {
            get
            {
                yield return AppResources.AllResults;
                foreach (var name in TypeNames)
                    yield return name.ToUpper();
            }
        }

        private string _Countries;

        /// <summary>
        /// Comma delimited list of countries short names.
        /// </summary>
        public string Countries
        {
            get { return _Countries; }
            set
            {
                _Countries = value;
                RaisePropertyChanged(nameof(Countries));
            }
        }

        /// <summary>
        /// Returns wether the current product has country feature.
        /// </summary>
        public bool HasCountries => TalrerenInfo.ProductId == "BLN";

        /// <summary>
        /// Load selected countries from settings.
        /// </summary>
        public void LoadCountries()
        {
            if (HasCountries && string.IsNullOrWhiteSpace(LocalSettings.SelectedCountries))
            {
                // If there is not countries selected, then we check current region ISO
                // If found, then we select it, otherwise, we select FR.
                LocalSettings.SelectedCountries = CountryFlagService.Countries.Select(x => x.iso).Contains(RegionInfo.CurrentRegion.TwoLetterISORegionName) ? RegionInfo.CurrentRegion.TwoLetterISORegionName : "FR";
            }

            // From short names to flags
            string[] shortNames = LocalSettings.SelectedCountries.Split(',');
            // Flags come out in the order of the flag list, not the saved order; unknown codes are
            // dropped, so "FR,XX" gives a single flag.
            string[] flags = CountryFlagService.Countries.Where(x => shortNames.Contains(x.iso)).Select(x => x.flag).ToArray();

            Countries = string.Join(",", flags);
        }


        /// <summary>
        /// Filter index
        /// </summary>
        private int filterIndex;
        public int FilterIndex
        {
            get => filterIndex;
            set
            {
                // Clamped to between 0 and the last filter; with no entities Filters holds only
                // the all-results entry, so any value becomes 0.
                filterIndex = Math.Min(Math.Max(0, value), Filters.Count() - 1);
                UpdateEntitiesAccordingToFilter();
            }
        }

        /// <summary>
        /// Load results from remote
        /// </summary>
        private void LoadResults(DataContainer result)
        {
            // The old index is kept so the same tab stays selected after a reload; it is written
            // back without going through the setter, so it is not clamped against the new type
            // list.
            var savingFilterIndex = Math.Max(0, filterIndex);

            model = result;
            // This replaces the whole unfiltered list; Entities is then rebuilt from it, and
            // Filters must be raised after that so the type names match.
            entities = model.Entities.Select(x => EntityViewModel.CreateRootLess(x, metadata, model)).ToList();
            UpdateEntitiesAccordingToFilter();
            RaisePropertyChanged(() => Filters);
            
            filterIndex = savingFilterIndex;
            RaisePropertyChanged(() => FilterIndex);
        }

        private void UpdateEntitiesAccordingToFilter()
        {
            // Index 0 means all results; index N selects the Nth distinct type name, so the filter
            // order must match Filters, which lists the all-results entry before the type names.
            Entities.ReplaceRange(entities.Where(e => filterIndex <= 0 || e.EntityTypePluralName == TypeNames.ElementAt(filterIndex - 1)));
        }

        protected override Task OnTabResumed()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Executed when user press 'search'
        /// </summary>
        public ICommand Search => new Command(async () =>
        {
            if (string.IsNullOrWhiteSpace(Query))
            {
                return;
            }

            LoaderVisibility = true;
            Entities.Clear();
            // The backing field is reset directly so no filtering runs on the empty list before
            // the results arrive.
            filterIndex = 0;
            RaisePropertyChanged(() => FilterIndex);

            // Get the results
            var result = await LoadingAndDisplayPopupIfErrorAsync(MainService.SearchAsync(Query, null));

            // On failure the old entities remain, so NoDataText still reflects the previous
            // results.
            if (result.IsSuccess)
            {
                LoadResults(result.Result);
            }

            LoaderVisibility = false;

            // Display there is no results
            RaisePropertyChanged(() => NoDataText);         
        }); 

        /// <summary>
        /// Empty while there are results or no query, so no message is shown before the first
        /// search.
        /// </summary>
        public string NoDataText => entities.Any() || string.IsNullOrWhiteSpace(Query) ? string.Empty : string.Format(AppResources.NoResultsFor, Query);
    }

}
