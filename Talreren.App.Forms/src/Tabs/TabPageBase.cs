using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms.Tabs
{
    /// <summary>
    /// The root page of a tab, with its view model made from the type given. Each time it appears
    /// its view model is shown; under Shell it takes the "args" query like BaseContentPage.
    /// </summary>
    public class TabPageBase : ContentPage, IPage, IQueryAttributable
    {
        public TabPageViewModelBase ViewModel { get; }

        public TabPageBase(Type viewModelType)
        {
            ViewModel = (TabPageViewModelBase)Activator.CreateInstance(viewModelType);
            ViewModel.Page = this;
            BindingContext = ViewModel;
            // A tab's page is built once: its view model gets its state then (the search its countries).
            ViewModel.LoadState(new LoadStateEventArgs());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _ = ViewModel.OnShow();
        }

        public void ApplyQueryAttributes(IDictionary<string, string> query)
        {
            if (query.TryGetValue("args", out var args))
            {
                ViewModel.LoadState(JsonConvert.DeserializeObject<LoadStateEventArgs>(Uri.UnescapeDataString(args)));
            }
        }
    }
}
