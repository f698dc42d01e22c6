/*
 * Inflates showroom_simple_collection into itself and keeps its empty-state view and recycler
 * view. It gives the recycler a vertical LinearLayoutManager, which is the manager that
 * AddEndlessScrollListener casts to, so this must be in place before that listener is added.
 */
namespace Talratix.Droid.Views
{
    using Android.Content;
    using Android.Support.V7.Widget;
    using Android.Util;
    using Android.Views;
    using Common;
    using Fragments.Common.Abstract;
    using GalaSoft.MvvmLight.Helpers;
    using ViewModel;


    /// <summary>
    /// Just a simple list view to hold all items in a collection.
    /// </summary>
    class StoreItemSimpleCollectionView : BaseStoreItemListView
    {
        private RecyclerView _storeItemsRecyclerView;
        private ObservableRecyclerAdapter<ShowroomItemViewModel, CachingViewHolder> _adapter;

        private EmptyStateView _emptyState;

        public StoreItemSimpleCollectionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public StoreItemSimpleCollectionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// The base constructor runs first and sets FragmentController, then this class's own
        /// Initialize runs.
        /// </summary>
        private void Initialize()
        {
            LayoutInflater.FromContext(this.Context).Inflate(Resource.Layout.showroom_simple_collection, this);
            _emptyState = FindViewById<EmptyStateView>(Resource.Id.empty_state);
            _storeItemsRecyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerview);
            _storeItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(this.Context));
        }
    }
}
