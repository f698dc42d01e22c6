using Android.OS;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    /// <summary>
    /// Share step listing apps to choose, seeded with the app names passed in.
    /// </summary>
    internal class MyCircleShareAppsFragment : BaseMyCircleShareSubFragment<SelectAppViewModel>
    {
        public const string TAG = nameof(MyCircleShareAppsFragment);
        private const string AppNamesKey = "appNames";

        public static MyCircleShareAppsFragment NewInstance(string[] appNames)
        {
            var fragment = new MyCircleShareAppsFragment();
            var args = new Bundle();
            args.PutStringArray(AppNamesKey, appNames);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var appNames = Arguments.GetStringArray(AppNamesKey);
            // App names only; the device list argument is left null.
            ViewModel = new AppDeviceSelectorViewModel(null, appNames);
        }
    }
}
