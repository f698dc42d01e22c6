/*
 * A filter button that opens a titled bottom sheet of the filters an IFilterableViewModel
 * supports. The sheet items are built once in the constructor, one FilterItem per supported
 * filter, so they reflect SupportedFilters at that moment. The item is enabled only when the
 * ConnectedViewModel is initialized, and visible only while FilteringSupported is true. Picking an
 * entry starts SetFilterAndFetchAsync with that filter's id.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Threading;

namespace Talratix.Droid.Fragments.Common.Operations
{
    internal class FilterMenuOperation : BaseBottomSheetMenuOperation
    {
        private readonly ConnectedViewModel _viewModel;
        private readonly IFilterableViewModel _filterModel;

        public FilterMenuOperation(ConnectedViewModel viewModel, IFilterableViewModel filterModel) : base(BuildFilterOperationsList(filterModel))
        {
            _viewModel = viewModel;
            _filterModel = filterModel;
        }

        public override int Id => Resource.Id.menuFilterShowsBy;

        public override int TitleResource => Resource.String.RevPageFilterLabel;

        public override int IconResource => Resource.Drawable.filter;

        public override ShowAsAction ShowAsAction => ShowAsAction.Always;

        public override int Order => 100;

        /// <summary>
        /// A null view model counts as not initialized, so the item is disabled.
        /// </summary>
        public override bool IsEnabled => _viewModel?.Initialized ?? false;

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var menuItem = base.AddToMenu(context, menu);
            // Visibility follows FilteringSupported; the binding is detached on the next AddToMenu
            // through Bindings.
            Bindings.Add(this.SetBinding(() => _filterModel.FilteringSupported).WhenSourceChanges(
                () => menuItem.SetVisible(_filterModel.FilteringSupported)));
            return menuItem;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // The current filter's id is passed to the dialog along with the items built at
            // construction.
            new BottomSheetTitledMenuDialog(context, I18N.String(I18N.RevPageFilterLabel), BottomSheetItems, ctoken,
                _filterModel.CurrentFilter.Id).Show();
        }

        private static IList<BottomSheetItem> BuildFilterOperationsList(IFilterableViewModel filterableViewModel)
        {
            // Null SupportedFilters gives an empty sheet instead of an exception.
            if (filterableViewModel.SupportedFilters == null)
            {
                return new List<BottomSheetItem>();
            }

            return filterableViewModel.SupportedFilters
                .Select(filter => new FilterItem(filter, filterableViewModel))
                .Cast<BottomSheetItem>()
                .ToList();
        }

        private class FilterItem : BottomSheetItem
        {
            private readonly Filter _filter;
            private readonly IFilterableViewModel _viewModel;

            public override string Id => _filter.Id;

            public override string Title => _filter.Name;

            public FilterItem(Filter filter, IFilterableViewModel viewModel)
            {
                _filter = filter;
                _viewModel = viewModel;
            }

            public override void Execute(Context context, CancellationToken ctoken)
            {
                // Runs without being awaited; the token given to Execute is passed on to the
                // fetch.
                _viewModel.SetFilterAndFetchAsync(Id, ctoken).FireAndForget();
            }
        }
    }
}
