/*
 * Turns a menu item into an expandable search field. AddToMenu attaches a DalvadexSearchView with
 * the subclass's hint and routes each submitted query to Search. Id, icon, show-as-action mode and
 * order are sealed, so every search operation uses the same smenu_search item with TOP_PRIORITY.
 */
using System.Threading;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseSearchOperation : BaseOperation, IFragmentControllerOperation
    {
        public abstract int SearchHintResource { get; }

        public abstract void Search(SearchView.QueryTextSubmitEventArgs args);

        public sealed override int Id => Resource.Id.smenu_search;
        public sealed override int IconResource => Resource.Drawable.action_search;
        /// <summary>
        /// Always shown, and CollapseActionView lets the item sit as its icon and expand into the
        /// search view when tapped.
        /// </summary>
        public sealed override ShowAsAction ShowAsAction => ShowAsAction.Always | ShowAsAction.CollapseActionView;
        public sealed override int Order => TOP_PRIORITY;

        public IFragmentController FragmentController { get; }

        protected BaseSearchOperation(IFragmentController fragmentController)
	    {
	        FragmentController = fragmentController;
	    }

        public sealed override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var menuItem = base.AddToMenu(context, menu);

            var searchView = new DalvadexSearchView(context)
            {
                QueryHint = context.GetString(SearchHintResource),
                Menu = menu,
                HostItem = menuItem
            };
            searchView.QueryTextSubmit += (sender, args) => { Search(args); };
            menuItem.SetActionView(searchView);
            return menuItem;
        }

        /// <summary>
        /// Left empty because searching goes through the search view's submit event, not through
        /// item execution.
        /// </summary>
        public sealed override void Execute(Context context, CancellationToken ctoken)
        {
        }
    }
}
