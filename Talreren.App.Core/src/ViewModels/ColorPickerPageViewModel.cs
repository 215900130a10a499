using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Picks the colour and icon of a record type's layout, or of one of its splits (splitId),
    /// and saves them. Arguments: metaEntityId, splitId.
    /// </summary>
    public class ColorPickerPageViewModel : TalrerenPageViewModelBase
    {
        const string IconExtension = ".png";

        string metaEntityId;
        string splitId;
        MetaEntityLayout layout;
        Color color;
        string icon;

        public ColorPickerPageViewModel()
        {
            ValidateCommand = new Command(async () => await ValidateAsync());
            DiscardCommand = new Command(async () => await CloseAsync());
        }

        /// <summary>
        /// The colour and icon saved so far.
        /// </summary>
        public Color CurrentColor { get; private set; }

        public string CurrentIcon { get; private set; }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// An image file name, e.g. "picto_act.png"; the layout keeps it without ".png".
        /// </summary>
        public string Icon
        {
            get => icon;
            set
            {
                icon = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Saves a change and closes the page.
        /// </summary>
        public ICommand ValidateCommand { get; }

        public ICommand DiscardCommand { get; }

        public override void LoadState(LoadStateEventArgs args)
        {
            base.LoadState(args);
            metaEntityId = args?.GetValueOrDefault<string>("metaEntityId");
            splitId = args?.GetValueOrDefault<string>("splitId");
        }

        protected override Task OnCreate()
        {
            if (metadata == null)
            {
                return Task.CompletedTask;
            }
            layout = metadata.GetLayoutById(metaEntityId);
            CurrentColor = Color = Color.FromHex(layout.GetColorAsHex(splitId));
            CurrentIcon = Icon = layout.GetIcon(splitId);
            RaiseAllPropertyChanged();
            return Task.CompletedTask;
        }

        async Task ValidateAsync()
        {
            if (LoaderVisibility || layout == null)
            {
                return;
            }
            if (Color == CurrentColor && Icon == CurrentIcon)
            {
                await CloseAsync();
                return;
            }

            // The copy carries the field lists too, since the whole layout is saved.
            var copy = layout.Copy();
            copy.LabelLayouts.AddRange(layout.LabelLayouts);
            copy.FieldLayouts.AddRange(layout.FieldLayouts);
            var hex = string.Format("#{0:X2}{1:X2}{2:X2}", (int)(Color.R * 255), (int)(Color.G * 255), (int)(Color.B * 255));
            var iconName = Icon.EndsWith(IconExtension) ? Icon.Substring(0, Icon.Length - IconExtension.Length) : Icon;
            if (string.IsNullOrEmpty(splitId))
            {
                copy.Color = hex;
                copy.Icon = iconName;
            }
            else
            {
                var split = copy.GetSplitLayout(splitId);
                if (split == null)
                {
                    copy.AddSplit(splitId, hex, iconName);
                }
                else
                {
                    split.Color = hex;
                    split.Icon = iconName;
                }
            }

            var result = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.SaveLayoutAsync(copy), () => LoaderVisibility);
            if (!result.IsSuccess)
            {
                return;
            }

            // The structure is read again, so every screen reloading on LayoutChanged gets it.
            await AllServices.MainService.GetStructureAsync(true);
            AllServices.MainService.OnLayoutChanged();
            await CloseAsync();
        }

        Task CloseAsync()
        {
            return ((Page)Page).Navigation.PopAsync();
        }
    }
}
