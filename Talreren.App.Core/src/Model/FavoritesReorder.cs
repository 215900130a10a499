namespace Talreren.App.Core.Model
{
    /// <summary>
    /// The message sent when the favourites were reordered.
    /// </summary>
    public static class FavoritesReorder
    {
        public const string Modified = nameof(Modified);
    }
}
