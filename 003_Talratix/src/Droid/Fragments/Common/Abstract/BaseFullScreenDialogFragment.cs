/*
 * Full-screen fragment shown like a dialog: on resume it hides the bottom navigation and shows a
 * back-arrow home button, and that button pops one back-stack entry through FragmentController.
 * OnAttach gets both controllers by explicit casts, so the host activity must implement
 * IBottomNavController and IActionBarController or attaching throws.
 */
using Android.Content;
using Android.OS;
using Android.Views;

using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseFullScreenDialogFragment : BaseFullScreenFragment
    {
        private IBottomNavController _bottomNavController;
        private IActionBarController _actionBarController;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            _bottomNavController = (IBottomNavController) context;
            _actionBarController = (IActionBarController) context;
        }

        public override void OnResume()
        {
            base.OnResume();
            HasOptionsMenu = true;
            _bottomNavController.SetBottomNavigationBarVisibility(false);
            _actionBarController.SetHomeAsUpEnabled(true);
            _actionBarController.SetHomeAsUpIcon(Resource.Drawable.ic_arrow_back);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                FragmentController.PopBackStack();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
