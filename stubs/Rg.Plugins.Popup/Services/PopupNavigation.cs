// Stand-in for Rg.Plugins.Popup (not served): the static popup stack of the pre-2.0 API; a push shows a popup above everything, a pop removes the top one.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> popupStack = new List<PopupPage>();

        // The popups shown, bottom first; the last one is on top.
        public static IReadOnlyList<PopupPage> PopupStack => popupStack;

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            if (popupStack.Contains(page))
            {
                return Task.FromException(new InvalidOperationException("The page is already in the popup stack."));
            }
            popupStack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            if (popupStack.Count == 0)
            {
                return Task.FromException(new InvalidOperationException("The popup stack is empty."));
            }
            var page = popupStack[popupStack.Count - 1];
            popupStack.RemoveAt(popupStack.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
