/*
 * Follows the same pattern as the count badge, but with an on/off marker. AddToMenu finds or
 * creates an UpdateDrawable in the icon layer UpdateDrawableResourceId and sets it from
 * GetUpdateAvailible. SetUpdateAvailible refreshes the marker later and needs AddToMenu to have
 * run first, since _icon and _badge are only assigned there.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Talratix.Droid.Common.OptionsMenuDrawables;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseUpdateBadgeOperation : BaseOperation
    {
        private LayerDrawable _icon;
        private UpdateDrawable _badge;

        protected abstract int UpdateDrawableResourceId { get; }

        protected abstract bool GetUpdateAvailible();

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var menuItem = base.AddToMenu(context, menu);

            // The cast throws if the icon is not a LayerDrawable.
            _icon = (LayerDrawable)menuItem.Icon;

            var badge = _icon.FindDrawableByLayerId(UpdateDrawableResourceId);
            if (badge is UpdateDrawable)
            {
                _badge = badge as UpdateDrawable;
            }
            else
            {
                _badge = new UpdateDrawable(context);
            }

            SetUpdateAvailible(GetUpdateAvailible());
            return menuItem;
        }

        protected void SetUpdateAvailible(bool updateAvailible)
        {
            _badge.SetUpdateAvailible(updateAvailible);
            // Mutate keeps the change from reaching other drawables that share this icon's
            // resource state.
            _icon.Mutate();
            _icon.SetDrawableByLayerId(UpdateDrawableResourceId, _badge);
        }
    }
}
