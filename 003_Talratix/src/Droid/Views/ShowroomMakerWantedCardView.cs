/*
 * Fills a showroom card for a wanted-device request. It shows a description, a request toggle
 * button, operation buttons, and no stats. The operations list is one ObservableCollection that a
 * binding rebuilds whenever ShowReserveButton changes, so the adapter shows or drops the reserve
 * operation in place. The request button runs a toggle operation, then redraws its icon from
 * IsRequested and resets the card's stats. Tapping the card opens the wanted-device detail page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    class ShowroomMakerWantedCardView : BaseShowroomItemCardView
    {
        private ShowroomMakerWantedViewModel _viewModel;
        /// <summary>
        /// A single collection for the card's lifetime. The adapter stays attached to it while the
        /// source-change callback clears and refills its contents.
        /// </summary>
        private readonly ObservableCollection<IOperation> _operations = new ObservableCollection<IOperation>();

        public ShowroomMakerWantedCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ShowroomMakerWantedCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs,
            defStyle)
        {
        }

        public override void SetData(ShowroomItemViewModel item, BaseFragment hostFragment)
        {
            // The cast throws for any other item subtype. The model must be stored before
            // BuildOperationsList and RenderRequestButton read it.
            _viewModel = (ShowroomMakerWantedViewModel) item;
            base.SetData(item, hostFragment);
            DeviceDescriptionTextView.Text = _viewModel.ShortDescription;
            OperationsRecyclerView.SetAdapter(BuildOperationsList().GetRecyclerAdapter(BindOperationsViewHolder, Resource.Layout.showroom_card_operation_layout));
            // Draws the icon for the current IsRequested state before the listener is attached, so
            // a reused card does not show the previous item's state.
            RenderRequestButton(RequestButton);
            RequestButton.SetOnClickListener(new RequestOnClickListener(new ToggleRequestOperation(_viewModel), RequestButton, this));
            BaseCard.SetOnClickListener(new OnMakerWantedCardClickedListener(_viewModel, FragmentController));
        }

        /// <summary>
        /// Holds the toggle operation, the button and the card. After a click, it can redraw the
        /// icon and refresh stats once the operation finishes.
        /// </summary>
        protected class RequestOnClickListener : Object, View.IOnClickListener
        {
            private readonly ImageButton _button;

            private readonly ShowroomMakerWantedCardView _cardView;
            private readonly ToggleRequestOperation _operation;

            public RequestOnClickListener(ToggleRequestOperation operation, ImageButton button,
                ShowroomMakerWantedCardView cardView)
            {
                _button = button;
                _cardView = cardView;
                _operation = operation;
            }

            public async void OnClick(View v)
            {
                // The icon and stats are updated only after the toggle completes, so they reflect
                // the state that IsRequested has after the operation.
                await _operation.ExecuteAsync(_cardView.Context, _cardView.CancellationToken);
                _cardView.RenderRequestButton(_button);
                _cardView.ResetStats();
            }
        }

        /// <summary>
        /// This card shows no stats.
        /// </summary>
        protected override IList<ItemStat> BuildStatsList()
        {
            return new List<ItemStat>();
        }

        protected ObservableCollection<IOperation> BuildOperationsList()
        {
            // The binding has a null target and is used only for its source-change callback. Each
            // change of ShowReserveButton rebuilds the list.
            Bindings.Add(new Binding<bool, bool>(_viewModel,
                () => _viewModel.ShowReserveButton,
                null, null,
                BindingMode.Default,
                false,
                false).WhenSourceChanges(() =>
            {
                // Clearing first prevents duplicates on repeated changes. The share operation is
                // always present, and reserve is added only while ShowReserveButton is true, so
                // the list has one or two entries.
                _operations.Clear();

                _operations.Add(new CardShareALinkOperation(_viewModel));
                if (_viewModel.ShowReserveButton)
                    _operations.Add(new ReserveMakerWantedOperation(_viewModel));
            }));

            return _operations;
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
        /// Shows the solid keep icon when the item is requested and the outline icon otherwise.
        /// </summary>
        private void RenderRequestButton(ImageButton button)
        {
            if (_viewModel.IsRequested)
            {
                button.SetImageResource(Resource.Drawable.ic_keep_solid_px_24dp);
            }
            else
            {
                button.SetImageResource(Resource.Drawable.ic_keep_px_24dp);
            }
        }

        /// <summary>
        /// Opens the wanted-device detail page, identified by the item's Title.
        /// </summary>
        internal class OnMakerWantedCardClickedListener : Object, View.IOnClickListener
        {
            private readonly ShowroomMakerWantedViewModel _showroomMakerWantedViewModel;
            private readonly IFragmentController _fragmentController;

            public OnMakerWantedCardClickedListener(ShowroomMakerWantedViewModel showroomMakerWantedViewModel,
                IFragmentController fragmentController)
            {
                _showroomMakerWantedViewModel = showroomMakerWantedViewModel;
                _fragmentController = fragmentController;
            }

            public void OnClick(View v)
            {
                _fragmentController.LaunchFragment(
                    StoreWantedDeviceDetailFragment.NewInstance(_showroomMakerWantedViewModel.Title),
                    nameof(StoreWantedDeviceDetailFragment));
            }
        }
    }
}
