using System;
using System.Threading.Tasks;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Core.Services
{
    public sealed class SessionManager
    {
        #region Fields
        private static readonly Lazy<SessionManager> lazy = new Lazy<SessionManager>(() => new SessionManager());

        private DateTime sessionExpirationTime;
        private bool tracking;
        #endregion

        #region Properties
        public static SessionManager Instance => lazy.Value;
        #endregion

        #region Constructors
        SessionManager()
        {
            sessionExpirationTime = DateTime.FromFileTimeUtc(0);
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Tracks the session until it expires; a call while it already tracks only extends it.
        /// </summary>
        public async Task StartTrackSessionAsync()
        {
            ExtendSession();
            if (tracking)
                return;
            tracking = true;
            // Polled each second, so ExtendSession or EndTrackSession take effect within about a
            // second.
            while (DateTime.Now < sessionExpirationTime)
            {
                await Task.Delay(1000);
            }

            tracking = false;
            OnSessionExpired();
        }
        #endregion

        #region Methods
        public void EndTrackSession()
        {
            // A date in 1601 makes the tracking loop exit and run expiry handling.
            sessionExpirationTime = DateTime.FromFileTimeUtc(0);
        }

        /// <summary>
        /// The duration is the one the last sign-in gave; without one there is no session to
        /// extend, and a session without one never expires.
        /// </summary>
        public void ExtendSession()
        {
            if (LocalSettings.SessionExpiration is int minutes)
                sessionExpirationTime = DateTime.Now.AddMinutes(minutes);
        }

        void OnSessionExpired()
        {
            // Only clears when expiry is configured and a session is stored.
            if (LocalSettings.SessionExpiration != null && !string.IsNullOrWhiteSpace(LocalSettings.SessionId))
            {
                LocalSettings.SessionId = null;

                AllServices.MainService.ClearSessionAsync();
                Talreren.App.Forms.App.Current.SetMainPage(null);
            }
        }
        #endregion
    }
}
