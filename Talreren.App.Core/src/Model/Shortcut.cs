using Talreren.App.Core.Services;

namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Represents a simple shortcut to an entity collection, as they are declared on
    /// the tablet's home screen, for instance.
    /// </summary>
    public class Shortcut
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>The meta entity unique identifier.</value>
        public string Uid { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the plural name.
        /// </summary>
        /// <value>The plural name.</value>
        public string Plural { get; set; }

        /// <summary>
        /// Icon name without extension, as used by layout icons.
        /// </summary>
        public string IconString { get; set; }

        public string EntityId { get; set; }

        /// <summary>
        /// Offline shortcuts presumably keep their data locally; AutoSync governs background
        /// refresh.
        /// </summary>
        public bool IsOffline { get; set; }

        public bool AutoSync { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// DefaultView and DefaultSubView pick the screen opened from the shortcut.
        /// </summary>
        public string DefaultView { get; set; }

        public string DefaultSubView { get; set; }

        /// <summary>
        /// Computed on each read from Color through ColorHelper.
        /// </summary>
        public string HexColor => ColorHelper.GetHexColor(Color);
    }
}
