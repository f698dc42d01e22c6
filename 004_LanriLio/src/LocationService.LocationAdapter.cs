/*
 * Receives fused-location callbacks and forwards each one, converted to a bridge location, to the
 * owning service's LocationChanged subscribers.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using LanriLio.Bridge.Location;
using LanriLio.Util;
using Nito.AsyncEx;

internal partial class LocationService
{
    private class LocationListener : Java.Lang.Object, Android.Gms.Location.ILocationListener
    {
        private LocationService _provider;

        public LocationListener(LocationService provider)
        {
            _provider = provider;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            // When nobody subscribes, the null-conditional invoke skips the conversion. Handlers
            // run on the looper passed when updates were requested.
            _provider.LocationChanged?.Invoke(_provider, _provider.ConvertToBridgeLocation(location));
        }
    }
}
