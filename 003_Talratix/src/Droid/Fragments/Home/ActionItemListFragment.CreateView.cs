using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class ActionItemListFragment
    {
        /// <summary>
        /// Lists the action items; pulling down refreshes them.
        /// </summary>
        private void CreateView(View view)
        {
            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
            // The fragment itself is the listener, so it must implement
            // SwipeRefreshLayout.IOnRefreshListener; its OnRefresh handles each pull.
            _refreshLayout.SetOnRefreshListener(this);

            var itemList = view.FindViewById<RecyclerView>(Resource.Id.action_item_list);
            itemList.SetLayoutManager(new LinearLayoutManager(Context));
            itemList.SetAdapter(new ObservableRecyclerAdapter<ActionItemViewModel, CachingViewHolder>(_viewModel.ActionItemList, BindViewHolder)
                .SetViewHolderFactory(CreateActionItemHolder));
        }

        private CachingViewHolder CreateActionItemHolder(ViewGroup parent, int viewType)
        {
            // viewType is ignored, so every row uses the same layout. The RecyclerView attaches
            // the row, hence false.
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.action_item_layout, parent, false));
        }
    }
}
