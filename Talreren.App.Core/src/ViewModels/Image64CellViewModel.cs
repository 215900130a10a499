using Talreren.App.Core.Model;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// An image kept in the value as base64 (type "sign": the signature drawn in the cell).
    /// </summary>
    public class Image64CellViewModel : FormCellViewModel
    {
        public Image64CellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        public string ImageBase64
        {
            get { return value; }
            set
            {
                Value = value;
                RaisePropertyChanged(nameof(ImageBase64));
            }
        }
    }
}
