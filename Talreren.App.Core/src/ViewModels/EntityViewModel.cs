using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// One record as the lists, the favourites, the search, the pick lists, the map and the record
    /// page show it. A record known only by its uid (a favourite still loading) has no Model until
    /// Update.
    /// </summary>
    public class EntityViewModel : TalrerenViewModelBase, IGeoItem
    {
        readonly string uid;
        readonly LogicNode node;
        readonly string rootUid;
        MetadataContainer metadata;
        DataContainer data;
        List<FieldViewModel> labels = new List<FieldViewModel>();
        List<FieldViewModel> fields = new List<FieldViewModel>();
        Color progressColor = Xamarin.Forms.Color.Transparent;
        bool isNew, isModified;

        public EntityViewModel(string uid)
        {
            this.uid = uid;
        }

        /// <summary>
        /// A record of a mind map: rootUid and the node's index open its page.
        /// </summary>
        public EntityViewModel(Entity entity, MetadataContainer metadata, DataContainer data, LogicNode node, string rootUid, TalrerenPageViewModelBase parent)
        {
            this.node = node;
            this.rootUid = rootUid;
            Page = parent?.Page;
            Update(entity, metadata, data);
        }

        /// <summary>
        /// A record outside a mind map (shortcut, map and search lists): it opens its own mind map.
        /// </summary>
        public static EntityViewModel CreateRootLess(Entity entity, MetadataContainer metadata, DataContainer data)
        {
            return new EntityViewModel(entity, metadata, data, null, null, null);
        }

        /// <summary>
        /// A choice of a dynamic pick list: the value stored is the dynIdentifier field, the one
        /// shown the dynName field.
        /// </summary>
        public static EntityViewModel CreateDynamic(Entity entity, MetadataContainer metadata, DataContainer data, string dynName, string dynIdentifier)
        {
            var vm = CreateRootLess(entity, metadata, data);
            vm.DynamicName = entity.GetFieldValue(dynName);
            vm.DynamicIdentifier = entity.GetFieldValue(dynIdentifier);
            return vm;
        }

        public void Update(Entity entity, MetadataContainer metadata, DataContainer data)
        {
            Model = entity;
            this.metadata = metadata;
            this.data = data;
            labels = Rows(metadata?.GetEntityLabels(entity));
            fields = Rows(metadata?.GetEntityFields(entity));
            All = labels.Concat(fields).ToList();
            RaiseAllPropertyChanged();
        }

        List<FieldViewModel> Rows(IEnumerable<System.Tuple<MetaField, FieldValue>> values)
        {
            return values?.Select(x => new FieldViewModel(metadata, data, Model.MetaEntityId, x.Item1, x.Item2, true)).ToList() ?? new List<FieldViewModel>();
        }

        public Entity Model { get; private set; }

        internal MetadataContainer Metadata => metadata;

        public string Uid => Model?.Uid ?? uid;

        public IEnumerable<FieldViewModel> Labels => labels;

        public IEnumerable<FieldViewModel> Fields => fields;

        /// <summary>
        /// The labels, then the fields, in layout order; the same rows each time.
        /// </summary>
        public IEnumerable<FieldViewModel> All { get; private set; } = new List<FieldViewModel>();

        public string Title => All.FirstOrDefault()?.Value ?? Uid ?? string.Empty;

        MetaEntity MetaEntity => Model == null ? null : metadata?.GetMetaEntityById(Model.MetaEntityId);

        MetaEntityLayout Layout => Model == null ? null : metadata?.GetLayoutById(Model.MetaEntityId);

        public string EntityTypeName => MetaEntity?.Name;

        public string EntityTypePluralName => MetaEntity?.PluralOrDefaultName;

        public string Icon => Layout?.GetIcon(Model.SplitId);

        public string Color => Layout?.GetColorAsHex(Model.SplitId);

        public bool HasDl => Model?.Document != null;

        public bool HasMindmap => Model?.HasMindmap == true;

        public bool IsLoading => Model == null;

        public bool IsSelected { get; set; }

        public string DynamicIdentifier { get; private set; }

        public string DynamicName { get; private set; }

        string ValueAt(int i) => All.ElementAtOrDefault(i)?.Value;
        string LabelAt(int i) => All.ElementAtOrDefault(i)?.Label;
        public string Value0 => ValueAt(0);
        public string Value1 => ValueAt(1);
        public string Value2 => ValueAt(2);
        public string Value3 => ValueAt(3);
        public string Label0 => LabelAt(0);
        public string Label1 => LabelAt(1);
        public string Label2 => LabelAt(2);
        public string Label3 => LabelAt(3);

        public Color ProgressColor
        {
            get => progressColor;
            set
            {
                progressColor = value;
                RaisePropertyChanged();
            }
        }

        public bool IsNew
        {
            get => isNew;
            set
            {
                isNew = value;
                RaisePropertyChanged();
            }
        }

        public bool IsModified
        {
            get => isModified;
            set
            {
                isModified = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting it adds or removes the favourite on the server; a refusal (the maximum count
        /// reached, say) leaves it as it was.
        /// </summary>
        public bool IsFavorite
        {
            get => AllServices.MainService.IsFavorite(Uid);
            set => _ = SetFavoriteAsync(value);
        }

        async Task SetFavoriteAsync(bool favorite)
        {
            var result = favorite
                ? await AllServices.MainService.AddToFavorites(Uid)
                : await AllServices.MainService.RemoveFromFavorites(Uid);
            await DisplayPopupIfErrorAsync(result);
            RaisePropertyChanged(nameof(IsFavorite));
            RaisePropertyChanged(nameof(FavoriteIcon));
        }

        public string FavoriteIcon => IsFavorite ? "favorites.png" : null;

        /// <summary>
        /// A record of a mind map opens its page; any other record opens its own mind map.
        /// </summary>
        public ICommand ShowCommand => new Command(async () =>
        {
            if (node != null)
            {
                await PushAsync<EntityPageViewModel>(new LoadStateEventArgs(new { rootUid, nIdx = node.Index }));
            }
            else if (Model != null)
            {
                LocalSettings.LastUid = Model.MapUid;
                Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new { uid = Model.MapUid }));
            }
        });

        /// <summary>
        /// Fetches the images of the record's image fields that came without their data.
        /// </summary>
        public async void LoadImages()
        {
            var images = All.Where(x => x.IsImage && string.IsNullOrEmpty(x.RawValue)).ToList();
            if (!images.Any())
            {
                return;
            }
            var result = await AllServices.MainService.GetImageAsync(Uid, CacheStrategy.Default, CancellationToken.None);
            if (result.HasResult)
            {
                var bytes = await AllServices.NetCache.ReadFileContentAsBytesAsync(result.Result.Name);
                images.ForEach(x => x.RawValue = bytes == null ? null : System.Convert.ToBase64String(bytes));
            }
        }

        public bool IsActive => Model?.Geolocation != null;

        public Position Location => new Position(Model?.Geolocation?.Lat ?? 0, Model?.Geolocation?.Lng ?? 0);

        public string PinTitle => Title;

        public bool IsOpen { get; set; }

        public double Lat => Model?.Geolocation?.Lat ?? 0;

        public double Lon => Model?.Geolocation?.Lng ?? 0;
    }
}
