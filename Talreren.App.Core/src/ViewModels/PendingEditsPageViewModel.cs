/*
 * Lists the forms kept in the device cache and opens a chosen one again as a modal form page.
 * LoadAsync reads them through CacheDataService on first show and on every resume. Each cached
 * item becomes a ReadOnlyFormViewModel, titled and coloured from the structure's form when it is
 * found.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Caching;
using Talreren.App.Core.Services;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// The forms kept on the device: posts waiting for the network and drafts, newest first. Each
    /// opens its form again.
    /// </summary>
    public class PendingEditsPageViewModel : TalrerenPageViewModelBase
    {
        public ObservableRangeCollection<ReadOnlyFormViewModel> Items { get; } = new ObservableRangeCollection<ReadOnlyFormViewModel>();

        protected override Task OnCreate()
        {
            return LoadAsync();
        }

        /// <summary>
        /// Back from a form, the draft may have been sent or saved again.
        /// </summary>
        protected override Task OnResume()
        {
            return LoadAsync();
        }

        private async Task LoadAsync()
        {
            var items = await CacheDataService.GetPendingEdits();
            Items.ReplaceRange(items.OrderByDescending(x => x.LastModifiedDate).Select(x =>
            {
                // metadata is null when the structure could not be read; the title then falls back
                // to the uid and the colour to the default.
                var form = metadata?.GetMetaFormByUniqueId(x.Uid);
                return new ReadOnlyFormViewModel
                {
                    Title = form?.Label ?? x.Uid,
                    // Kept in UTC.
                    Date = x.LastModifiedDate.ToLocalTime(),
                    Key = x.Filename,
                    IsDraft = x.IsDraft,
                    TitleColor = ColorHelper.GetHexColorOrDefault(form == null ? null : metadata.GetLayoutById(form.MetaEntityId).Color)
                };
            }));
        }

        public ICommand OpenCommand => new Command<ReadOnlyFormViewModel>(async item =>
        {
            // Key holds the cache filename; a null item, or a key the cache no longer returns,
            // does nothing.
            var pending = item == null ? null : await CacheDataService.GetPendingItem(item.Key);
            if (pending == null)
            {
                return;
            }
            // The cache filename goes along as key, next to the form uid, root uid and node index.
            await PushModalAsync<FormPageViewModel>(new LoadStateEventArgs(new
            {
                rootUid = pending.RootUid,
                nIdx = pending.NodeIndex,
                form = pending.Uid,
                key = pending.Filename
            }));
        });
    }
}
