/*
 * Adds a numeric badge to a menu icon. After the base class adds the item, the icon is treated as
 * a layer list. The layer at CountDrawableResourceId is reused if it is already a CountDrawable
 * and replaced by a new one otherwise, and the value from GetCount is drawn into it. SetCount can
 * update the badge later, but only after AddToMenu has assigned _icon and _badge.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Talratix.Droid.Common.OptionsMenuDrawables;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseCountBadgeOperation : BaseOperation
    {
        private LayerDrawable _icon;
        private CountDrawable _badge;

        protected abstract int CountDrawableResourceId { get; }

        protected abstract long GetCount();

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var menuItem =  base.AddToMenu(context, menu);

            // The item's icon must be a LayerDrawable; any other drawable makes this cast throw.
            _icon = (LayerDrawable)menuItem.Icon;

            var badge = _icon.FindDrawableByLayerId(CountDrawableResourceId);
            if (badge is CountDrawable)
            {
                _badge = badge as CountDrawable;
            }
            else
            {
                _badge = new CountDrawable(context);
            }

            SetCount(GetCount());
            return menuItem;
        }

        protected void SetCount(long count)
        {
            _badge.SetCount(count);
            // Mutate gives this icon its own state, so the layer change does not appear on other
            // drawables loaded from the same resource.
            _icon.Mutate();
            _icon.SetDrawableByLayerId(CountDrawableResourceId, _badge);
        }
    }
}
