/*
 * A SearchView that, while expanded as a menu action view, hides every other item of the given
 * menu and shows those items again when it collapses.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Java.Lang;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Common
{
    class DalvadexSearchView : SearchView
    {
        public IMenu Menu { private get; set; }
        public IMenuItem HostItem { private get; set; }

        public DalvadexSearchView(Context context) : base(context)
        {
        }

        public override void OnActionViewExpanded()
        {
            base.OnActionViewExpanded();
            SetMenuItemsVisibility(false);
        }

        public override void OnActionViewCollapsed()
        {
            base.OnActionViewCollapsed();
            SetMenuItemsVisibility(true);
        }

        private void SetMenuItemsVisibility(bool visible)
        {
            // Both Menu and HostItem must be set, or expanding and collapsing leave the menu
            // untouched. HostItem itself is skipped so that the search item stays visible.
            if (Menu != null && HostItem != null)
            {
                for (var itter = 0; itter < Menu.Size(); itter++)
                {
                    var item = Menu.GetItem(itter);
                    if (item != HostItem)
                    {
                        item.SetVisible(visible);
                    }
                }
            }
        }
    }
}
