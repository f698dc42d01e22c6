/*
 * Base for the top fragment of a bottom-navigation section: on resume it shows the bottom bar and
 * removes the home button. Subclasses supply a back-stack tag and a navigation bar id. The hard
 * casts in OnAttach require the host to implement both controller interfaces.
 */
using Android.Content;
using Android.OS;

using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseSectionRootFragment : BaseFullScreenFragment
    {
        private IBottomNavController _bottomNavController;
        private IActionBarController _actionBarController;

        public abstract string BackstackTag { get; }

        public abstract int NavBarId { get; }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            _bottomNavController = (IBottomNavController) context;
            _actionBarController = (IActionBarController) context;
        }

        public override void OnResume()
        {
            base.OnResume();
            _bottomNavController.SetBottomNavigationBarVisibility(true);
            _actionBarController.SetHomeAsUpEnabled(false);
        }
    }
}
