/*
 * Applies the same type-to-template rules as EntityDataTemplateSelector, but reads from its own
 * separately assigned set of template properties, so a host can supply a second set of templates
 * for the same view-model types.
 */
using System;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    public class EntityDataTemplateSelector2 : DataTemplateSelector
    {
        public DataTemplate OfflineTemplate2 { get; set; }
        public DataTemplate FieldTemplate2 { get; set; }
        public DataTemplate FirstFieldTemplate2 { get; set; }
        public DataTemplate EntityTemplate2 { get; set; }
        public DataTemplate LinkTemplate2 { get; set; }
        public DataTemplate DlTemplate2 { get; set; }
        public DataTemplate GridTemplate2 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item gets no template. Unmatched non-null types fall through to the default
            // case, which throws a plain Exception.
            if (item == null)
                return null;
            switch (item)
            {
                case FieldViewModel field:
                    // If a template property was never set, the matching case returns null, just
                    // as it does for a null item.
                    return field.IconVisible ? FirstFieldTemplate2 : FieldTemplate2;
                case EntityViewModel _:
                    return EntityTemplate2;
                case GroupNodeLinkViewModel _:
                    return LinkTemplate2;
                case FavoriteViewModel _:
                    return OfflineTemplate2;
                case DlViewModel _:
                    return DlTemplate2;
                case EntityListPageViewModel _:
                    return GridTemplate2;
                default:
                    throw new Exception();
            }
        }
    }
}
