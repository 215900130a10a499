/*
 * Interface for a page refreshed with a source page, tab and load-state arguments.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    public interface IRootPage
    {
        void Refresh(Page fromPage, TalrerenTab tab, LoadStateEventArgs args);
    }
}
