using System;
using System.Threading.Tasks;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Core.Services
{
    public sealed class SessionManager
    {
        #region Fields
        private static readonly Lazy<SessionManager> lazy = new Lazy<SessionManager>(() => new SessionManager());

        private TimeSpan sessionDuration;
        private DateTime sessionExpirationTime;
        #endregion

        #region Properties
        public static SessionManager Instance => lazy.Value;
        #endregion

        #region Constructors
        SessionManager()
        {
            // A missing setting gives minus one minute, so every deadline lands in the past.
            sessionDuration = TimeSpan.FromMinutes(LocalSettings.SessionExpiration ?? -1);
            sessionExpirationTime = DateTime.FromFileTimeUtc(0);
        }
        #endregion

        #region Tasks
        public async Task StartTrackSessionAsync()
        {
            ExtendSession();
            // Polled each second, so ExtendSession or EndTrackSession take effect within about a
            // second.
            while (DateTime.Now < sessionExpirationTime)
            {
                await Task.Delay(1000);
            }

            OnSessionExpired();
        }
        #endregion

        #region Methods
        public void EndTrackSession()
        {
            // A date in 1601 makes the tracking loop exit and run expiry handling.
            sessionExpirationTime = DateTime.FromFileTimeUtc(0);
        }

        public void ExtendSession()
        {
            sessionExpirationTime = DateTime.Now.Add(sessionDuration);
        }

        void OnSessionExpired()
        {
            // Only clears when expiry is configured and a session is stored.
            if (LocalSettings.SessionExpiration != null && !string.IsNullOrWhiteSpace(LocalSettings.SessionId))
            {
                LocalSettings.SessionId = null;

                AllServices.MainService.UpdateDefaultRequestHeaders();
                Talreren.App.Forms.App.Current.SetMainPage(null);
            }
        }
        #endregion
    }
}
