/*
 * After a login check, asks the user to confirm a maker-wanted reservation. On confirmation it
 * runs the view model's reservation request behind a full-screen progress dialog. Only a result
 * that is non-null and unsuccessful produces feedback, namely a snackbar with the result's
 * ErrorSummary. Success and a null result show nothing here.
 */
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using System.Threading;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class ReserveMakerWantedOperation : BaseOperation
  {
    private readonly ShowroomMakerWantedViewModel _viewModel;
    public override int Id => Resource.Id.action_reserve_maker_wanted;
    public override int TitleResource => Resource.String.shw_mw_reservation_button;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => _viewModel?.Initialized ?? false;

    public ReserveMakerWantedOperation(ShowroomMakerWantedViewModel viewModel)
    {
      _viewModel = viewModel;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      if (!AppContext.UserLoggedIn)
      {
        ActionDisabledUntilLoginDialog.Show(context);
        return;
      }

      var builder = new AlertDialog.Builder(context);
      builder.SetTitle(I18N.String(I18N.MwReservationDialogTitle));
      builder.SetMessage(I18N.String(I18N.MwReservationDialogContent));
      builder.SetPositiveButton(I18N.String(I18N.MwReservationDialogPrimaryLabel), async (sender, args) =>
      {
        var progressDialog = new FullscreenProgressDialog<AsyncResult>(context, ctoken);
        // The request receives the progress dialog's token, which that dialog was built with
        // ctoken to produce, rather than ctoken itself.
        var result = await progressDialog.Show(_viewModel.ReserveMakerWantedRequest(progressDialog.CancellationToken));
        if (result != null && !result.Success)
        {
          // Looked up only on failure. It is null when the context is not an
          // ICoordinatorBasedActivity.
          var coordinatorLayout = (context as ICoordinatorBasedActivity)?.GetBaseLayout();
          BaseFragment.BuildSnackbar(coordinatorLayout, result.ErrorSummary).Show();
        }
      });
      // Cancel only closes the dialog, and no request is sent.
      builder.SetNegativeButton(I18N.String(I18N.MwReservationDialogCancelLabel), (sender, args) =>
      {
      });
      builder.Show();
    }
  }
}
