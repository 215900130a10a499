using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.WsModel;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, and the dialogs and navigation of the page
    /// that shows it (Page), through INavService.
    /// </summary>
    public class TalrerenViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPage Page { get; set; }

        protected static INavService Nav => DependencyService.Get<INavService>();

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void RaiseAllPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Page.DisplayAlert(title, message, accept, cancel);
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Page.DisplayAlert(title, message, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Page.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        /// <summary>
        /// The server's own message for a failed result, else one for its kind of failure; null
        /// for a success.
        /// </summary>
        public string GetMessage(TalrerenResult result)
        {
            if (result == null || result.IsSuccess)
            {
                return null;
            }
            var serverMessage = result.ServerError?.Errors?.FirstOrDefault()?.Value;
            if (!string.IsNullOrWhiteSpace(serverMessage))
            {
                return serverMessage;
            }
            return result.ErrorType == ErrorType.WEB || result.ErrorType == ErrorType.TIMEOUT
                ? AppResources.Error_network_no_internet_message
                : AppResources.Error_network_title;
        }

        /// <summary>
        /// Shows an alert when the result failed.
        /// </summary>
        protected async Task DisplayPopupIfErrorAsync(TalrerenResult result)
        {
            var message = GetMessage(result);
            if (message != null && Page != null)
            {
                await DisplayAlert(AppResources.Error_network_title, message, AppResources.Ok);
            }
        }

        /// <summary>
        /// Asks the server to unlock the locked content of the mind map uid. A refusal is shown.
        /// </summary>
        public async Task<TalrerenResult<EmptyResponse>> Purchase(string uid)
        {
            var result = await AllServices.MainService.PurchaseAsync(new PurchaseRequest { Uid = uid }, CancellationToken.None);
            await DisplayPopupIfErrorAsync(result);
            return result;
        }

        public void Refresh(IPage fromPage, TalrerenTab tab, LoadStateEventArgs args)
        {
            Nav.Refresh(fromPage, tab, args);
        }

        public Task PushAsync<T>(LoadStateEventArgs args) where T : TalrerenPageViewModelBase
        {
            return Nav.PushAsync<T>(Page, args);
        }
    }
}
