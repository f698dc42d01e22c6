/*
 * Fills a showroom card for a device with its description, logo, a list of operation buttons, and
 * two stats. Tapping the card opens the device's store detail page through FragmentController,
 * with the device's title and release status. SetData can be called again on reuse. It then
 * rebuilds the operations adapter and the card click listener from the new model.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Object = Java.Lang.Object;

namespace Talratix.Droid.Views
{
    class ShowroomDeviceCardView : BaseShowroomItemCardView
    {
        private ShowroomDeviceViewModel _viewModel;

        public ShowroomDeviceCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ShowroomDeviceCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs,
            defStyle)
        {
        }

        public override void SetData(ShowroomItemViewModel item, BaseFragment hostFragment)
        {
            // The cast throws for any other item subtype. The model is kept because the stats,
            // operations and listener all read it.
            _viewModel = (ShowroomDeviceViewModel) item;
            base.SetData(item, hostFragment);
            DeviceDescriptionTextView.Text = _viewModel.ShortDescription;
            BindingHelpers.ApplyIconUrl(DeviceLogo, Context, _viewModel.IconUri);
            // The operations list is rebuilt for the current model on each SetData. Each row is
            // bound by BindOperationsViewHolder.
            OperationsRecyclerView.SetAdapter(BuildOperationsList().GetRecyclerAdapter(BindOperationsViewHolder, Resource.Layout.showroom_card_operation_layout));
            // A fresh listener captures the current model, so a reused card opens the right
            // device.
            BaseCard.SetOnClickListener(new OnDeviceCardClickedListener(_viewModel, FragmentController));
        }

        /// <summary>
        /// Sets the operation's title and a click listener that runs it with the card's
        /// CancellationToken.
        /// </summary>
        private void BindOperationsViewHolder(CachingViewHolder cachingViewHolder, IOperation baseCardOperation,
            int position)
        {
            var button = cachingViewHolder.FindCachedViewById<Button>(Resource.Id.btn_operation);
            button.SetText(baseCardOperation.TitleResource);
            button.SetOnClickListener(new OperationExecuteOnClickListener(Context, baseCardOperation,
                CancellationToken));
        }

        /// <summary>
        /// Two stats in this order: the number of published apps, then the number of added devices.
        /// </summary>
        protected override IList<ItemStat> BuildStatsList()
        {
            return new List<ItemStat>
            {
                new ItemStat(Resource.Drawable.ic_dapp_published_24dp, I18N.String(I18N.ShwDappsPublishedTooltipText),
                    _viewModel.NumApps),
                new ItemStat(Resource.Drawable.ic_dapp_24dp, I18N.String(I18N.ShwDevicesAddedTooltipText),
                    _viewModel.NumDevices),
            };
        }

        /// <summary>
        /// Two operations: share a link to the device, and scan for the device through
        /// FragmentController.
        /// </summary>
        protected IList<IOperation> BuildOperationsList()
        {
            return new List<IOperation>
            {
                new CardShareALinkOperation(_viewModel), new ScanForDeviceOperation(_viewModel, FragmentController)
            };
        }
    }

    /// <summary>
    /// Declared at namespace level, unlike the nested listeners of the other cards. It opens the
    /// device detail page with both Title and ReleaseStatus.
    /// </summary>
    internal class OnDeviceCardClickedListener : Object, View.IOnClickListener
    {
        private readonly ShowroomDeviceViewModel _showroomDeviceViewModel;
        private readonly IFragmentController _fragmentController;

        public OnDeviceCardClickedListener(ShowroomDeviceViewModel showroomDeviceViewModel,
            IFragmentController fragmentController)
        {
            _showroomDeviceViewModel = showroomDeviceViewModel;
            _fragmentController = fragmentController;
        }

        public void OnClick(View v)
        {
            _fragmentController.LaunchFragment(
                StoreDeviceDetailFragment.NewInstance(_showroomDeviceViewModel.Title,
                    _showroomDeviceViewModel.ReleaseStatus),
                nameof(StoreDeviceDetailFragment));
        }
    }
}
