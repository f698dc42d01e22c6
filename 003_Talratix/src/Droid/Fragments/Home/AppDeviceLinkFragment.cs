/*
 * Hosts the app's linked-devices screen as a home child fragment. The app and owner names go into
 * the arguments bundle, are read back in OnCreate, and are passed to an AppDetailDevicesFragment
 * placed in the layout's FragmentContainer. The child transaction runs in OnViewCreated, so it
 * repeats whenever the view is recreated. OnResume resets the action bar title each time the
 * screen comes back.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.AppDetail;
using Square.OkHttp3.Logging;
using System;
using System.Text;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Home
{
    class AppDeviceLinkFragment : BaseHomeChildFragment
    {
        public const string TAG = "AppDeviceLinkFragment";
        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";

        private string _appName;
        private string _ownerName;

        public static AppDeviceLinkFragment NewInstance(string appName, string ownerName)
        {
            var fragment = new AppDeviceLinkFragment();
            var bundle = new Bundle();
            bundle.PutString(AppNameKey, appName);
            bundle.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout handed to WrapView must contain the FragmentContainer id, or the child
            // transaction below has no target.
            return WrapView(inflater, container, Resource.Layout.fragment_dshb_app_link);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            // Replace rather than Add, so a recreated view ends with one devices fragment in the
            // container instead of stacked copies.
            transaction.Replace(Resource.Id.FragmentContainer, AppDetailDevicesFragment.NewInstance(_appName, _ownerName));
            transaction.Commit();
        }

        public override void OnResume()
        {
            base.OnResume();
            // The title is set on every resume, so it is restored after another screen has changed
            // the shared action bar.
            ActionBarTitle = I18N.String(I18N.DshLinkTitle);
        }
    }
}
