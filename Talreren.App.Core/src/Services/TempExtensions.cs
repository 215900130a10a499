/*
 * Maps layout models to the request objects used to save them, with a separate, smaller mapping
 * for each split layout.
 */
using System.Linq;
using Talreren.App.Core.Network;
using Talreren.App.Core.Model;
using Xamarin.Forms;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Services
{
    static class TempExtensions
    {
        public static SaveLayoutContentRequest Transform(this MetaEntityLayout item)
        {
            // Fields and Labels are copied into new arrays. A null SplitLayouts stays null instead
            // of becoming an empty array.
            return new SaveLayoutContentRequest
            {
                Color = item.Color,
                Id = item.Id,
                Icon = item.Icon,
                Fields = item.Fields.ToArray(),
                Labels = item.Labels.ToArray(),
                SplitLayouts = item.SplitLayouts?.Select(s => s.Transform()).ToArray()
            };
        }

        /// <summary>
        /// Only Color, Id and Icon carry over to a split request.
        /// </summary>
        public static SaveLayoutSplitContentRequest Transform(this SplitEntityLayout item)
        {
            return new SaveLayoutSplitContentRequest
            {
                Color = item.Color,
                Id = item.Id,
                Icon = item.Icon,
            };
        }
    }
}
