/*
 * Toolbar action for a home card that passes the given operations to its bottom-sheet base class.
 * It is always shown and placed late, at order 100. It reports itself enabled only once its
 * connected view model exists and is initialized.
 */
using Android.Content;
using System.Collections.Generic;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Android.Views;

namespace Talratix.Droid.Fragments.Home.Operations
{
    class HomeCardMoreOperation : BaseBottomSheetMenuOperation
    {
        private readonly ConnectedViewModel _viewModel;

        public HomeCardMoreOperation(ConnectedViewModel viewModel, IList<BaseOperation> bottomSheetOperations) : base(bottomSheetOperations)
        {
            _viewModel = viewModel;
        }

        public override int Id => Resource.Id.op_home_card_more;
        public override int TitleResource => Resource.String.app_card_more_ops;
        public override int IconResource => Resource.Drawable.ic_dot_list;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 100;
        /// <summary>
        /// A null view model gives null here, which is not equal to true, so the action stays
        /// disabled until initialization is done.
        /// </summary>
        public override bool IsEnabled => _viewModel?.Initialized == true;
    }
}
