using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms.Common
{
    /// <summary>
    /// A page that view models can show dialogs on. OnShow runs each time the page appears.
    /// </summary>
    public class BaseContentPage : ContentPage, IPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnShow();
        }

        protected virtual void OnShow()
        {
        }
    }

    /// <summary>
    /// A page with its view model: created here, its navigation arguments given by NavService or,
    /// under Shell, by the route's "args" query (the JSON of the LoadStateEventArgs).
    /// </summary>
    public class BaseContentPage<T> : BaseContentPage, IQueryAttributable where T : TalrerenPageViewModelBase
    {
        public T ViewModel { get; }

        public BaseContentPage()
        {
            ViewModel = Activator.CreateInstance<T>();
            ViewModel.Page = this;
            BindingContext = ViewModel;
        }

        /// <summary>
        /// The page's OnShow runs once its view model has loaded, so that it sees what was loaded.
        /// </summary>
        protected override async void OnAppearing()
        {
            await Task.WhenAny(ViewModel.OnShow());
            base.OnAppearing();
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
