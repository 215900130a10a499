using System.Threading.Tasks;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// The page a view model is shown on: its dialogs.
    /// </summary>
    public interface IPage
    {
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }

    /// <summary>
    /// Navigation between pages by view-model type; the Forms part implements it.
    /// </summary>
    public interface INavService
    {
        void SetMainPage(string username = null);
        Task PushAsync<T>(IPage fromPage, LoadStateEventArgs args) where T : TalrerenPageViewModelBase;
        Task PushModalAsync<T>(IPage fromPage, LoadStateEventArgs args) where T : TalrerenPageViewModelBase;
        Task PushPopupAsync(IPage fromPage, EPopupPage epage, string args = null);
        void Refresh(IPage fromPage, TalrerenTab tab, LoadStateEventArgs param);
        Task PushModalAsync(IPage fromPage, EModalPage eModalPage);
    }

    /// <summary>
    /// The root tabs. The lower-case name of each is its Shell route.
    /// </summary>
    public enum TalrerenTab
    {
        Home,
        Mindmap,
        Geolocation,
        Favorites,
        Search,
        MindMap = Mindmap
    }

    public enum EPopupPage
    {
        ImagePage,
        AdvancedSettingsPage,
        AboutPage
    }

    public enum EModalPage
    {
        UiLanguagesPage,
        UploadImageSizePage
    }

    /// <summary>
    /// None is the default. A record type's defaultView names one of these, ignoring case.
    /// </summary>
    public enum ViewType
    {
        None,
        List,
        Calendar,
        Chart,
        Grid,
        Schedule = Calendar,
        Graph = Chart
    }

    public enum NodeType
    {
        Root,
        Node,
        GroupNode,
        Leaf,
        FolderRoot
    }
}
