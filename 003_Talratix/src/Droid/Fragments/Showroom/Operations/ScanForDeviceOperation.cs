/*
 * Starts device discovery from the showroom for a logged-in user, passing the device's title and
 * release status with the Showroom scan source. Early-access devices first get an info dialog, and
 * discovery starts only if the user taps OK. Other devices go straight to discovery. Both paths
 * call UiUtil.StartDeviceDiscovery with the same arguments.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Utils;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class ScanForDeviceOperation : BaseOperation, IFragmentControllerOperation
  {
    private readonly ShowroomDeviceViewModel _viewModel;

    public override int Id => Resource.Id.action_showroom_device_detail_scan;
    public override int TitleResource => Resource.String.shw_device_scan_button;
    public override int IconResource => Resource.Drawable.ic_action_add;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => _viewModel?.Initialized ?? false;

    /// <summary>
    /// Set once in the constructor, exposed through IFragmentControllerOperation, and forwarded to
    /// StartDeviceDiscovery.
    /// </summary>
    public IFragmentController FragmentController { get; }

    public ScanForDeviceOperation(ShowroomDeviceViewModel viewModel, IFragmentController fragmentController)
    {
      _viewModel = viewModel;
      FragmentController = fragmentController;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      if (!AppContext.UserLoggedIn)
      {
        ActionDisabledUntilLoginDialog.Show(context);
        return;
      }

      // For early access the return below skips the direct call, so discovery runs only from the
      // OK button. The Cancel button does nothing.
      if (_viewModel.IsEarlyAccess)
      {
        new AlertDialog.Builder(context)
          .SetTitle(Resource.String.shw_device_scan_info_title)
          .SetMessage(Resource.String.shw_device_scan_info_message)
          .SetPositiveButton(Resource.String.shw_device_scan_info_ok,
            (o, args) => { UiUtil.StartDeviceDiscovery(context, FragmentController, _viewModel.Title, _viewModel.ReleaseStatus, DdiScanSource.Showroom); })
          .SetNegativeButton(Resource.String.shw_device_scan_info_cancel, (o, args) => { })
          .Show();
        return;
      }

      UiUtil.StartDeviceDiscovery(
        context,
        FragmentController,
        _viewModel.Title,
        _viewModel.ReleaseStatus,
        DdiScanSource.Showroom);
    }
  }
}
