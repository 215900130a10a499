/*
 * Shows or hides a toolbar item by adding it to or removing it from its parent ContentPage's
 * ToolbarItems whenever IsVisible changes, and reapplies the current value once shortly after
 * construction.
 */
using System;
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class HideableToolbarItem : ToolbarItem
    {
        public HideableToolbarItem() : base()
        {
            InitVisibility();
        }

        /// <summary>
        /// The 100 ms wait gives the item time to be attached to a page. If Parent is still not a
        /// ContentPage by then, the call does nothing.
        /// </summary>
        private async void InitVisibility()
        {
            await System.Threading.Tasks.Task.Delay(100);

            //initialize page toolbaritems with value of isvisible
            OnIsVisibleChanged(this, false, IsVisible);
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(HideableToolbarItem), null, propertyChanged: OnIsVisibleChanged);
        /// <summary>
        /// Adds only when visible and absent, and removes only when hidden and present, so
        /// repeating a value never duplicates the item.
        /// </summary>
        private static void OnIsVisibleChanged(BindableObject bindable, object _oldvalue, object _newvalue)
        {
            var item = (bindable as HideableToolbarItem);
            var toolbar = (item.Parent as ContentPage)?.ToolbarItems;
            if (toolbar == null)
                return;

            var value = (bool)_newvalue;

            if (value && !toolbar.Contains(item))
                toolbar.Add(item);

            if (!value && toolbar.Contains(item))
                toolbar.Remove(item);
        }

    }
}
