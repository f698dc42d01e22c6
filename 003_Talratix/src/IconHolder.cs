/*
 * Holds two icon strings as public fields, a default icon and an active one, with no behavior of
 * its own.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Model;
using Talratix.ViewModel;
using Serilog;
using Xamarin.Essentials;

namespace Talratix
{
    class IconHolder
    {
        public string DefaultIcon;
        public string ActiveIcon;
    }
}
