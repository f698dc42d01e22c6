/*
 * Shows a static definition page in a full-screen dialog. It inflates the layout through WrapView
 * and sets the action bar title on each resume, with no view model or other state.
 */
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Settings
{
    internal class DefinitionFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = nameof(DefinitionFragment);


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return WrapView(inflater, container, Resource.Layout.FScDefinition);
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.SettingsAboutWhatIsTitle);
        }
    }
}
