/*
 * Base for screens nested inside a bottom-navigation section. On resume these screens hide the
 * bottom bar and show a menu-icon home button, and the home button navigates through
 * FragmentController.PopBackStackHierarchical using the section root supplied by the subclass. The
 * controllers are obtained by soft casts, so a host that lacks either interface skips those calls.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseSectionChildFragment : BaseFullScreenFragment
    {
        private IBottomNavController _bottomNavController;
        private IActionBarController _actionBarController;

        /// <summary>
        /// Each subclass initializes this per instance with a new root fragment of its section.
        /// </summary>
        protected abstract BaseSectionRootFragment SectionRootFragmentInstance { get; }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            _bottomNavController = context as IBottomNavController;
            _actionBarController = context as IActionBarController;
        }

        public override void OnResume()
        {
            base.OnResume();
            HasOptionsMenu = true;
            _bottomNavController?.SetBottomNavigationBarVisibility(false);
            _actionBarController?.SetHomeAsUpEnabled(true);
            _actionBarController?.SetHomeAsUpIcon(Resource.Drawable.ic_menu_24dp);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance, 0);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
