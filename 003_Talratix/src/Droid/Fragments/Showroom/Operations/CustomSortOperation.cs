/*
 * Toolbar sort action that opens a titled bottom-sheet menu listing the operations given to the
 * constructor. Those operations carry out the actual sorting; this class only presents them. It
 * stays disabled until the connected view model is initialized, and a null view model also keeps
 * it disabled.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using System.Collections.Generic;
using System.Threading;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class CustomSortOperation : BaseBottomSheetMenuOperation
  {
    private readonly ConnectedViewModel _viewModel;

    public CustomSortOperation(ConnectedViewModel viewModel, IList<BaseOperation> bottomSheetOperations)
      : base(bottomSheetOperations)
    {
      _viewModel = viewModel;
    }

    public override int Id => Resource.Id.action_showroom_sort;
    public override int TitleResource => Resource.String.shw_sort_by;
    public override int IconResource => Resource.Drawable.ic_sort_opt_selected;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override int Order => 100;
    public override bool IsEnabled => _viewModel?.Initialized ?? false;

    public override void Execute(Context context, CancellationToken ctoken)
    {
      // BottomSheetItems comes from the base class, which received bottomSheetOperations. ctoken
      // is passed on to the dialog unchanged.
      var bottomSheetDialog = new BottomSheetTitledMenuDialog(
        context,
        I18N.String(I18N.ShwSortBy),
        BottomSheetItems,
        ctoken);
      bottomSheetDialog.Show();
    }
  }
}
