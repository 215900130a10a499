/*
 * Passes the favorite flag straight through to the wrapped entity view model for reading and
 * writing, and raises no change notification itself.
 */
namespace Talreren.App.Core.ViewModels
{
    public class FavoriteViewModel : TalrerenViewModelBase
    {
        private readonly EntityViewModel entity;

        public FavoriteViewModel(EntityViewModel form)
        {
            entity = form;
        }

        public bool IsFavorite
        {
            get => entity.IsFavorite;
            set => entity.IsFavorite = value;
        }
    }
}
