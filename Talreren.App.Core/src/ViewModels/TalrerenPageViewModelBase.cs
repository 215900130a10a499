using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Base of the view model of a page: it gets its navigation arguments (LoadState), then the
    /// page calls OnShow each time it appears: the first time the structure is loaded and OnCreate
    /// runs, later OnResume.
    /// </summary>
    public class TalrerenPageViewModelBase : TalrerenViewModelBase
    {
        bool created;
        bool loaderVisibility;

        public MetadataContainer metadata;

        public bool LoaderVisibility
        {
            get => loaderVisibility;
            set
            {
                loaderVisibility = value;
                RaisePropertyChanged();
            }
        }

        public virtual void LoadState(LoadStateEventArgs args)
        {
        }

        public async Task OnShow()
        {
            if (!created)
            {
                created = true;
                await InitMetadata();
                await OnCreate();
            }
            else
            {
                await OnResume();
            }
        }

        protected virtual Task OnCreate()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnResume()
        {
            return Task.CompletedTask;
        }

        protected async Task InitMetadata()
        {
            metadata = (await AllServices.MainService.GetStructureAsync(false)).Result;
        }

        /// <summary>
        /// Awaits the task, with the given loader property set meanwhile, and shows an alert when
        /// it failed.
        /// </summary>
        protected async Task<TalrerenResult<T>> LoadingAndDisplayPopupIfErrorAsync<T>(Task<TalrerenResult<T>> task, Expression<Func<bool>> loader = null)
        {
            var property = (loader?.Body as MemberExpression)?.Member as PropertyInfo;
            property?.SetValue(this, true);
            try
            {
                var result = await task;
                await DisplayPopupIfErrorAsync(result);
                return result;
            }
            finally
            {
                property?.SetValue(this, false);
            }
        }

        public Task PushModalAsync<T>(LoadStateEventArgs args) where T : TalrerenPageViewModelBase
        {
            return Nav.PushModalAsync<T>(Page, args);
        }

        public Task PopModalAsync()
        {
            return ((Xamarin.Forms.Page)Page).Navigation.PopModalAsync();
        }

        public Task PopToRootAsync()
        {
            return ((Xamarin.Forms.Page)Page).Navigation.PopToRootAsync();
        }
    }

    /// <summary>
    /// The view model of a tab's root page: showing the tab again resumes it.
    /// </summary>
    public class TabPageViewModelBase : TalrerenPageViewModelBase
    {
        protected override Task OnResume()
        {
            return OnTabResumed();
        }

        protected virtual Task OnTabResumed()
        {
            return Task.CompletedTask;
        }
    }
}
