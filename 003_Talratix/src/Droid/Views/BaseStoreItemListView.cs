/*
 * Supplies the shared parts that store item lists are built from. GetItemViewType maps each
 * showroom item kind to a plain card layout, or to a header card layout for position 0 when
 * ListHeader is non-empty. CreateStoreItemViewHolder inflates the layout for that view type.
 * StoreItemBindViewHolder passes the item's view model to its card and fills the header text.
 * CreateStoreItemAdapter wires these three together. AddEndlessScrollListener adds two scroll
 * listeners: one pages in more items unless a refresh is running, and one reports drags. The
 * binder and GetItemViewType share the same position-0 header test.
 */
namespace Talratix.Droid.Views
{
    using Android.Content;
    using Android.Support.V7.Widget;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Common;
    using Fragments.Common.Abstract;
    using Fragments.Common.Operations;
    using Fragments.Home.Operations;
    using GalaSoft.MvvmLight.Helpers;
    using Interfaces;
    using Model;
    using Newtonsoft.Json;
    using System;
    using System.Threading;
    using ViewModel;

    /// <summary>
    /// Common to all list views.
    /// </summary>
    abstract class BaseStoreItemListView : FrameLayout
    {
        // Each type may have multiple ViewHolder types == multiple item layout types,
        // I'm just putting them in here for convenience.

        // App
        private const int AppViewType = 1;
        /// <summary>
        /// Each item kind has a plain view type and a header view type. The header variant is
        /// chosen only for position 0 of a list whose ListHeader is non-empty.
        /// </summary>
        private const int AppHeaderViewType = 2;

        // Device
        private const int DeviceViewType = 3;
        private const int DeviceHeaderViewType = 4;

        // MakerWanted
        private const int MakerWantedViewType = 5;
        private const int MakerWantedHeaderViewType = 6;

        /// <summary>
        /// While this is true, the endless-scroll callback skips fetching, so a refresh and a page
        /// fetch don't run together.
        /// </summary>
        protected bool IsRefreshing;

        protected BaseFragment HostFragment { get; set; }
        /// <summary>
        /// Taken from Context in Initialize, and null when the hosting context doesn't implement
        /// IFragmentController.
        /// </summary>
        protected IFragmentController FragmentController;

        /// <summary>
        /// Reads through HostFragment, so HostFragment must be set before the endless-scroll
        /// callback runs, or this throws NullReferenceException.
        /// </summary>
        protected CancellationToken CancellationToken =>
            HostFragment.CancellationToken;

        /// <summary>
        /// Null or empty means no header. A non-empty value makes position 0 use a header layout
        /// and receive this text.
        /// </summary>
        protected virtual string ListHeader => null;

        protected BaseStoreItemListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        protected BaseStoreItemListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.FragmentController = this.Context as IFragmentController;
        }

        /// <summary>
        /// Casts the item to the view model that matches its ItemType and passes it, with
        /// HostFragment, to the card in the holder. A failed cast or a missing card view skips
        /// SetData, while an unknown ItemType throws.
        /// </summary>
        protected void StoreItemBindViewHolder(CachingViewHolder holder, ShowroomItemViewModel item, int position)
        {
            switch (item.ItemType)
            {
                case ShowroomItemType.App:
                    var app = item as ShowroomAppViewModel;
                    var appCardView = holder.FindCachedViewById<ShowroomAppCardView>(Resource.Id.showroom_app_card);
                    if (app != null)
                    {
                        appCardView?.SetData(app, this.HostFragment);
                    }
                    break;
                case ShowroomItemType.Device:
                    var device = item as ShowroomDeviceViewModel;
                    var deviceCardItem = holder.FindCachedViewById<ShowroomDeviceCardView>(Resource.Id.showroom_device_card);
                    if (device != null)
                    {
                        deviceCardItem?.SetData(device, this.HostFragment);
                    }
                    break;
                case ShowroomItemType.MakerWanted:
                    var makerWanted = item as ShowroomMakerWantedViewModel;
                    var makerWantedCardView = holder.FindCachedViewById<ShowroomMakerWantedCardView>(Resource.Id.showroom_maker_wanted_card);
                    if (makerWanted != null)
                    {
                        makerWantedCardView?.SetData(makerWanted, this.HostFragment);
                    }
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            // Uses the same position-0 test as GetItemViewType, so this holder came from a
            // with_header layout that contains list_header_text. If the two tests diverged,
            // headerText would be null here.
            if (!string.IsNullOrEmpty(this.ListHeader) && position == 0)
            {
                var headerText = holder.FindCachedViewById<TextView>(Resource.Id.list_header_text);
                headerText.Text = this.ListHeader;
            }
        }

        /// <summary>
        /// Inflates with parent only for layout params (attachToRoot is false), because the
        /// RecyclerView attaches the view itself. Any id not produced by GetItemViewType throws.
        /// </summary>
        protected CachingViewHolder CreateStoreItemViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(this.Context);

            View itemView;
            switch (viewType)
            {
                case AppViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_app_card, parent, false);
                    break;
                case AppHeaderViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_app_card_with_header, parent, false);
                    break;
                case DeviceViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_device_card, parent, false);
                    break;
                case DeviceHeaderViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_device_card_with_header, parent, false);
                    break;
                case MakerWantedViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_maker_wanted_card, parent, false);
                    break;
                case MakerWantedHeaderViewType:
                    itemView = inflater.Inflate(Resource.Layout.showroom_maker_wanted_card_with_header, parent, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(itemView);
        }

        /// <summary>
        /// Example: with ListHeader set, a Device item gives 4 at position 0 and 3 at position 3.
        /// With ListHeader null, every position gives the plain type.
        /// </summary>
        protected int GetItemViewType(int position, ShowroomItemViewModel showroomItem)
        {
            var needsHeader = position == 0 && !string.IsNullOrEmpty(this.ListHeader);

            switch (showroomItem.ItemType)
            {
                case ShowroomItemType.App:
                    return needsHeader ? AppHeaderViewType : AppViewType;
                case ShowroomItemType.Device:
                    return needsHeader ? DeviceHeaderViewType : DeviceViewType;
                case ShowroomItemType.MakerWanted:
                    return needsHeader ? MakerWantedHeaderViewType : MakerWantedViewType;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The recycler view must already have a LinearLayoutManager. Any other manager reaches the
        /// endless listener as null through the as cast.
        /// </summary>
        protected void AddEndlessScrollListener(ShowroomListViewModel dataSource, RecyclerView recyclerView)
        {
            var scrollListener = new LinearLayoutEndlessRecyclerViewScrollListener(recyclerView.GetLayoutManager() as LinearLayoutManager, async () =>
            {
                // The flag is checked each time the listener fires. After a fetch completes, the
                // whole adapter is redrawn.
                if (!this.IsRefreshing)
                {
                    await dataSource.FetchMoreItemsAsync(this.CancellationToken);
                    recyclerView.GetAdapter()?.NotifyDataSetChanged();
                }
            });
            recyclerView.AddOnScrollListener(scrollListener);
            
            // this is set up here just for Simple views, as it doesn't make sense for Multi views
            recyclerView.AddOnScrollListener(new NewUserMessageScrollListener(dataSource));
        }

        /// <summary>
        /// The list adapter every store list uses: its rows take the card layout that
        /// GetItemViewType picks.
        /// </summary>
        protected ObservableRecyclerAdapter<ShowroomItemViewModel, CachingViewHolder> CreateStoreItemAdapter(System.Collections.ObjectModel.ObservableCollection<ShowroomItemViewModel> items)
        {
            return new Adapters.ViewTypeRecyclerAdapter<ShowroomItemViewModel>(items, StoreItemBindViewHolder, CreateStoreItemViewHolder, GetItemViewType);
        }

        #region Inner classes

        /// <summary>
        /// Each time a drag starts, maps the data source's ItemType string to a NewUserMessage key
        /// and passes it to NumService.Handle. Device lists also pass a second key together with
        /// the data source.
        /// </summary>
        private class NewUserMessageScrollListener : RecyclerView.OnScrollListener
        {
            private readonly ShowroomListViewModel _dataSource;

            public NewUserMessageScrollListener(ShowroomListViewModel dataSource)
            {
                _dataSource = dataSource;
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);

                if (newState == RecyclerView.ScrollStateDragging)
                {
                    NewUserMessage.Key key;
                    switch (_dataSource.ItemType)
                    {
                        case "showroomApp":
                            key = NewUserMessage.Key.DApps1;
                            break;
                        case "showroomDevice":
                            key = NewUserMessage.Key.SoftDevices1;
                            break;
                        case "showroomMakerWanted":
                            key = NewUserMessage.Key.MakerWanted1;
                            break;
                        // An unrecognised ItemType raises a debug alert and returns without
                        // calling NumService.
                        default:
                            DebugAlert.Fail("Unknown list type scrolled");
                            return;
                    }

                    NumService.Handle(key);
                    if (_dataSource.ItemType == "showroomDevice")
                    {
                        NumService.Handle(NewUserMessage.Key.SoftDevices2, _dataSource);
                    }
                }
            }
        }
        #endregion
    }
}
