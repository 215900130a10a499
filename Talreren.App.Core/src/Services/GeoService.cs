/*
 * Asks for location-while-in-use permission and finds the device's position, with each platform
 * call run on the main thread. The public methods wrap private ones and turn any exception into
 * Denied or null. A position lookup tries the last known location first and only then asks for a
 * fresh medium-accuracy fix within 20 seconds. A found position is saved to LocalSettings, and the
 * main service's default request headers are then updated.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Core.Services
{
    public class GeoService
    {
        public static async Task<PermissionStatus> RequestPermissionAsync()
        {
            try
            {
                return await RequestPermissionAsyncInternal()
                    .ConfigureAwait(false);
            }
            catch
            {
                // Any exception from the check or the request comes back as Denied, so callers
                // always get a status.
                return PermissionStatus.Denied;
            }
        }

        private static async Task<PermissionStatus> RequestPermissionAsyncInternal()
        {
            PermissionStatus status = PermissionStatus.Unknown;
            // The lambda writes the captured status on the main thread, and the await makes sure
            // it is set before it is checked below.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            });

            // A granted status skips the prompt; every other status, Unknown included, leads to a
            // request.
            if(status != PermissionStatus.Granted)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                });
            }
            return status;
        }

        public static async Task<Position?> GetCurrentPosition()
        {
            // No lookup is tried on an unknown platform.
            if (DeviceInfo.Platform == (DevicePlatform.Unknown))
                return null;
            try
            {
                return await GetCurrentPositionInternal();
            }
            catch
            {
                return null;
            }
        }

        private static async Task<Position?> GetCurrentPositionInternal()
        {
            Location position = null;
            try
            {

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    position = await Geolocation.GetLastKnownLocationAsync();
                });

                // A fresh fix is only requested when no cached location exists.
                if (position == null)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        position = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.Medium,
                            Timeout = TimeSpan.FromSeconds(20)
                        });
                    });
                }
            }
            catch
            {

            }

            Position? pos = position != null ? new Position(position.Latitude, position.Longitude) : (Position?)null;

            // With no position, the stored coordinates and the headers stay unchanged.
            if (pos.HasValue)
            {
                LocalSettings.LastKnownLatitude = pos.Value.Latitude;
                LocalSettings.LastKnownLongitude = pos.Value.Longitude;

                AllServices.MainService.UpdateDefaultRequestHeaders();
            }

            return pos;
        }
    }
}
