/*
 * Shows a vertical list whose rows are StoreItemListView instances, each bound to one
 * ShowroomListViewModel. SetListAdapter must run before binding: it stores the host fragment, its
 * cancellation token and the preview count, then sets an adapter whose factory builds a new
 * StoreItemListView for each holder. Binding passes each row's list, the host fragment, false and
 * the preview count to SetStoreItemListAdapter, then sets the row background.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Talratix.ViewModel;

namespace Talratix.Droid.Views
{
    using Fragments.Common.Abstract;

    /// <summary>
    /// Contains a list of horizontal lists.
    /// </summary>
    class StoreItemMultiListView : RecyclerView
    {
        private const int DefaultNumberOfPreviews = 5;
        private int _numPreviews;

        private BaseFragment _hostFragment;
        private System.Threading.CancellationToken _cancellationToken;

        public StoreItemMultiListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public StoreItemMultiListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // A one-column grid, so rows stack vertically, and nested scrolling is turned off for
            // this list.
            this.SetLayoutManager(new GridLayoutManager(this.Context, 1));
            this.SetDivider(Resource.Drawable.divider_horizontal_default);
            this.NestedScrollingEnabled = false;
        }

        /// <summary>
        /// One row per list, each a horizontal list of at most mxWidth items.
        /// </summary>
        public void SetListAdapter(System.Collections.ObjectModel.ObservableCollection<ShowroomListViewModel> lists, BaseFragment hostFragment, int mxWidth = DefaultNumberOfPreviews)
        {
            _hostFragment = hostFragment;
            _cancellationToken = hostFragment.CancellationToken;
            // Caps how many items each row receives; it is 5 unless the caller passes mxWidth.
            _numPreviews = mxWidth;
            SetAdapter(new ObservableRecyclerAdapter<ShowroomListViewModel, CachingViewHolder>(lists, ListsBindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(new StoreItemListView(Context, null))));
        }

        private void ListsBindViewHolder(CachingViewHolder holder, ShowroomListViewModel list, int position)
        {
            var itemView = holder.ItemView as StoreItemListView;
            // If the holder's view is not a StoreItemListView, it is replaced with a new one
            // before binding.
            if (itemView is null)
            {
                holder.ItemView = new StoreItemListView(this.Context, null);
            }

            (holder.ItemView as StoreItemListView)?.SetStoreItemListAdapter(list, _hostFragment, false, _numPreviews);

            holder.ItemView.SetBackgroundResource(Resource.Color.colorViewBackground);
        }
    }
}
