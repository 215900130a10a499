// Stand-in for Xamarin.Forms.Platform.Android (its Android build cannot load here): the Shell renderer and the renderer of a shell item's bottom tabs.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public interface IShellContext
    {
        Shell Shell { get; }
    }

    public interface IShellItemRenderer
    {
        ShellItem ShellItem { get; set; }
    }

    public class ShellRenderer : IShellContext
    {
        private IShellItemRenderer itemRenderer;

        public ShellRenderer(Context context)
        {
            AndroidContext = context;
        }

        public Context AndroidContext { get; }

        public Shell Shell { get; private set; }

        // The renderer of the shell's current item, made again when the current item changes.
        public IShellItemRenderer CurrentItemRenderer
        {
            get
            {
                var item = Shell?.CurrentItem;
                if (item != null && itemRenderer?.ShellItem != item)
                {
                    itemRenderer = CreateShellItemRenderer(item);
                    itemRenderer.ShellItem = item;
                }
                return itemRenderer;
            }
        }

        public void SetElement(VisualElement element)
        {
            Shell = (Shell)element;
        }

        protected virtual IShellItemRenderer CreateShellItemRenderer(ShellItem shellItem)
        {
            return new ShellItemRenderer(this);
        }
    }

    public class ShellItemRenderer : IShellItemRenderer
    {
        public ShellItemRenderer(IShellContext shellContext)
        {
            ShellContext = shellContext;
        }

        protected IShellContext ShellContext { get; }

        public ShellItem ShellItem { get; set; }

        // A tap on the bottom tab of a section: another section is proposed to the shell item (the shell may
        // cancel it), the current one is reselected.
        public void SelectTab(ShellSection section)
        {
            if (section == ShellItem.CurrentItem)
            {
                OnTabReselected(section);
            }
            else
            {
                ((IShellItemController)ShellItem).ProposeSection(section);
            }
        }

        protected virtual void OnTabReselected(ShellSection shellSection)
        {
        }
    }
}
