/*
 * Shows store items in a simple list or grid. SetStoreItemListAdapter chooses a layout manager
 * from the column count and builds the item adapter from the data source's ItemList through the
 * base class. When endless scrolling is on, it also adds the base class's scroll listener so more
 * items load.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Ioc;

namespace Talratix.Droid.Views
{
    class StoreItemListView : BaseStoreItemListView
    {
        public StoreItemListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public StoreItemListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Both constructors call this to inflate view_store_device_list_simple, which holds the
        /// RecyclerView looked up later.
        /// </summary>
        void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.view_store_device_list_simple, this);
        }

        /// <summary>
        /// Lists the items in one column, or in a grid when columnCount is above 1; with endless
        /// scrolling the next page loads near the end.
        /// </summary>
        public void SetStoreItemListAdapter(ShowroomListViewModel dataSource, Fragments.Common.Abstract.BaseFragment hostFragment, bool endlessScrolling = true, int columnCount = 1)
        {
            HostFragment = hostFragment;
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.store_device_list_recycler_view);
            // Only values above 1 give a grid, e.g. 3 gives three columns, while 1, 0 or a
            // negative count gives a single linear column.
            recyclerView.SetLayoutManager(columnCount > 1 ? new GridLayoutManager(Context, columnCount) : new LinearLayoutManager(Context));
            recyclerView.SetAdapter(CreateStoreItemAdapter(dataSource.ItemList));
            if (endlessScrolling)
            {
                AddEndlessScrollListener(dataSource, recyclerView);
            }
        }
    }
}
