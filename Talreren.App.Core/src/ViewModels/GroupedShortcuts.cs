/*
 * Holds one collapsible group of shortcut view models, with its header color, a contrasting text
 * color and an expand toggle. Its badge totals are computed from the member shortcuts. Each
 * shortcut calls OnModified through its Group link so the header re-reads them.
 */
using Talreren.App.Core.Services;
using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.ViewModels
{
    public class GroupedShortcuts : TalrerenViewModelBase
    {
        private bool _expanded;

        /// <summary>
        /// Adding to this list raises no notification. Call OnModified after any change that
        /// affects the totals.
        /// </summary>
        public List<ShortcutViewModel> Shortcuts = new List<ShortcutViewModel>();

        public GroupedShortcuts(string key, string label, string color)
        {
            Key = key;
            Label = label;
            Color = color;
            // Color must be a hex string that Color.FromHex can parse. Dark headers get white
            // text.
            TextColor = ColorHelper.IsDark(Color) ? "White" : "Black";

        }

        public string Key { get; private set; }

        public string Label { get; private set; }

        public string Color { get; private set; }

        public string TextColor { get; private set; }

        public bool Expanded
        {
            get => _expanded; set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    RaisePropertyChanged("Expanded");
                    // StateIcon is derived from Expanded, so both are announced together.
                    RaisePropertyChanged("StateIcon");
                }
            }
        }

        public string StateIcon
        {
            get
            {
                if (Expanded == false)
                    return "►";
                else
                    return "▼";
            }
        }

        public bool DeltaItemsCountVisible => Shortcuts.Any(x => x.DeltaItemsCountVisible);

        /// <summary>
        /// Null counts are skipped, and an empty group sums to 0. For example, 3, null and 2 give
        /// 5.
        /// </summary>
        public int? DeltaItemsCount => Shortcuts.Sum(x => x.DeltaItemsCount);

        internal void OnModified()
        {
            RaisePropertyChanged(nameof(DeltaItemsCountVisible));
            RaisePropertyChanged(nameof(DeltaItemsCount));
        }
    }
}
