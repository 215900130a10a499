/*
 * Chooses which Xamarin.Forms DataTemplate renders each bound item by matching the item's
 * view-model type against template properties the host assigns, such as from XAML. Field items are
 * further split on IconVisible. A null item yields no template, and any type not listed throws.
 */
using System;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    public class EntityDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OfflineTemplate { get; set; }
        public DataTemplate FieldTemplate { get; set; }
        public DataTemplate FirstFieldTemplate { get; set; }
        public DataTemplate EntityTemplate { get; set; }
        public DataTemplate LinkTemplate { get; set; }
        public DataTemplate DlTemplate { get; set; }
        public DataTemplate GridTemplate { get; set; }

        /// <summary>
        /// Cases are tested from top to bottom, so an item whose type matches more than one pattern
        /// gets the template of the first matching case.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
                return null;
            switch (item)
            {
                case FieldViewModel field:
                    return field.IconVisible ? FirstFieldTemplate : FieldTemplate;
                case EntityViewModel _:
                    return EntityTemplate;
                case GroupNodeLinkViewModel _:
                    return LinkTemplate;
                case FavoriteViewModel _:
                    return OfflineTemplate;
                case DlViewModel _:
                    return DlTemplate;
                case EntityListPageViewModel _:
                    return GridTemplate;
                default:
                    throw new Exception();
            }
        }
    }
}
