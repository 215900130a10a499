/*
 * Carries the immutable result of one sync step to event handlers: a progress color, the item's
 * uid, and an optional TalrerenResult that defaults to null.
 */
using System;
using Xamarin.Forms;
using Talreren.App.Core.Network;

namespace Talreren.App.Core.Services
{
    public class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(Color color, string uid, TalrerenResult talrerenResult = null)
        {
            ProgressColor = color;
            Uid = uid;
            TalrerenResult = talrerenResult;
        }

        public Color ProgressColor { get; }
        public string Uid { get; }
        public TalrerenResult TalrerenResult { get; }
    }
}
