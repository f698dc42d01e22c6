/*
 * Bottom-sheet menu entry for the wishlist, shown on the connected-device screen. It is always
 * placed as an action, sorts at order 100, and stays disabled until the ConnectedViewModel it was
 * given reports Initialized.
 */
using System.Collections.Generic;

using Android.Views;

using Talratix.Droid.Fragments.Common.Operations.Abstract;


using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Settings.Operations
{
    class MyCircleDetailsOperation : BaseBottomSheetMenuOperation
    {
        private readonly ConnectedViewModel _viewModel;

        public MyCircleDetailsOperation(
            ConnectedViewModel viewModel,
            IList<BaseOperation> bottomSheetOperations)
            : base(bottomSheetOperations)
        {
            _viewModel = viewModel;
        }

        public override int Id => Resource.Id.menu_wishlist;
        public override int TitleResource => Resource.String.circleSettingsWishlist;
        public override int IconResource => Resource.Drawable.main_mywishlist_icon;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;

        public override int Order => 100;
        /// <summary>
        /// Read on each access, so the entry turns on as soon as the model finishes initializing.
        /// </summary>
        public override bool IsEnabled => _viewModel.Initialized;
    }
}
