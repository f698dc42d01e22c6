/*
 * A sort button that opens a titled bottom sheet listing a SortableViewModel's supported sort
 * orders. The items are created once in the constructor, one SortItem per order. Each item, when
 * chosen, calls SetSortOrderAsync with its id. The button is enabled only once the view model is
 * initialized, and the dialog receives CurrentSortOrder along with the items.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using System.Threading;

namespace Talratix.Droid.Fragments.Common.Operations
{
    internal class SortMenuOperation : BaseBottomSheetMenuOperation
    {
        private readonly SortableViewModel _viewModel;

        public SortMenuOperation(SortableViewModel viewModel) : base(BuildSortOperationsList(viewModel))
        {
            _viewModel = viewModel;
        }

        public override int Id => Resource.Id.menuSortCardsBy;

        public override int TitleResource => Resource.String.ShwSortBy;

        public override int IconResource => Resource.Drawable.action_sort;

        public override ShowAsAction ShowAsAction => ShowAsAction.Always;

        public override int Order => 100;

        /// <summary>
        /// A null view model disables the item.
        /// </summary>
        public override bool IsEnabled => _viewModel?.Initialized ?? false;

        public override void Execute(Context context, CancellationToken ctoken)
        {
            new BottomSheetTitledMenuDialog(context, I18N.String(I18N.ShwSortBy), BottomSheetItems, ctoken,
                _viewModel.CurrentSortOrder).Show();
        }

        private static IList<BottomSheetItem> BuildSortOperationsList(SortableViewModel sortableViewModel)
        {
            // There is no null check here, so SupportedSortOrders must be non-null when the
            // operation is constructed.
            return sortableViewModel.SupportedSortOrders
                .Select(sortOrder => new SortItem(sortOrder, sortableViewModel))
                .Cast<BottomSheetItem>()
                .ToList();
        }

        private class SortItem : BottomSheetItem
        {
            private readonly SortOrder _sortOrder;
            private readonly SortableViewModel _viewModel;

            /// <summary>
            /// This is the sort order's id, which is the value SetSortOrderAsync receives.
            /// </summary>
            public override string Id => _sortOrder.Id;

            public override string Title => _sortOrder.Name;

            public SortItem(SortOrder sortOrder, SortableViewModel viewModel)
            {
                _sortOrder = sortOrder;
                _viewModel = viewModel;
            }

            public override void Execute(Context context, CancellationToken ctoken)
            {
                // The returned task is not awaited; the call starts the sort change and returns at
                // once.
                _viewModel.SetSortOrderAsync(Id, ctoken);
            }
        }
    }
}
