/*
 * Shows the disabled-account screen in the login flow: it inflates a fixed layout and sets the
 * action bar title on each resume, and the base class supplies the logo and up navigation.
 */
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Login
{
    class AccountDisabledFragment : BaseLoginFragment
    {
        public const string TAG = "AccountDisabledFragment";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.DisabledAccountView, container, false);
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.LoginAccountDisabledTitle);
        }
    }
}
