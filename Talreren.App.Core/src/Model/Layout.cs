/*
 * Layouts pair an Id with a color and an icon; GetColorAsHex passes the stored color through
 * ColorHelper.GetHexColorOrDefault, and SplitEntityLayout.Copy builds a new instance holding the
 * same three values.
 */
using Talreren.App.Core.Services;

namespace Talreren.App.Core.Model
{
    //
    // Base class
    //
    public class BaseLayout
    {
        public string Id
        {
            get;
            set;
        }

        public string Color
        {
            get;
            set;
        }

        public string Icon
        {
            get;
            set;
        }

        public string GetColorAsHex()
        {
            return ColorHelper.GetHexColorOrDefault(Color);
        }
    }

    //
    // Contain a reference of all column that the user must be aware of
    //
    public class SplitEntityLayout : BaseLayout
    {
        /// <summary>
        /// Setting a property on the returned copy leaves this layout unchanged, since the copy is
        /// a separate object.
        /// </summary>
        public SplitEntityLayout Copy()
        {
            return new SplitEntityLayout()
            {
                Color = Color,
                Id = Id,
                Icon = Icon
            };
        }
    }
}
