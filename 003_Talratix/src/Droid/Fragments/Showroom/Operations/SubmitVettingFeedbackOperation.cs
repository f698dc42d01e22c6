/*
 * Submits the user's vetting vote for a showroom device. A binding added in AddToMenu makes the
 * menu item's enabled state follow the vetting view model's EnablePrimaryButton. Execute starts
 * the vote asynchronously and does not wait for it. On success it pops the back stack and shows a
 * long confirmation snackbar. On failure it shows the device view model's ErrorSummary instead.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class SubmitVettingFeedbackOperation : BaseOperation, IFragmentControllerOperation
  {
    private readonly ShowroomDeviceDetailViewModel _viewModel;
    private readonly VettingVoteViewmodel _vettingViewModel;

    public override int Id => Resource.Id.action_submit;
    public override int TitleResource => Resource.String.shw_vetting_patch_done_title;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => _viewModel.Initialized && _vettingViewModel.EnablePrimaryButton;

    public IFragmentController FragmentController { get; }

    public SubmitVettingFeedbackOperation(ShowroomDeviceDetailViewModel viewModel,
      VettingVoteViewmodel vettingViewModel, IFragmentController fragmentController)
    {
      _viewModel = viewModel;
      _vettingViewModel = vettingViewModel;
      FragmentController = fragmentController;
    }

    public override IMenuItem AddToMenu(Context context, IMenu menu)
    {
      var item = base.AddToMenu(context, menu);
      // Keeps the menu item in step with EnablePrimaryButton after it has been added. The binding
      // lives in Bindings, so clearing that list stops these updates.
      Bindings.Add(
        new Binding<bool, bool>(_vettingViewModel, () => _vettingViewModel.EnablePrimaryButton)
          .WhenSourceChanges(() => item.SetEnabled(_vettingViewModel.EnablePrimaryButton)));
      return item;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      // Returns at once, so the vote and its snackbar happen only after the task completes.
      ExecuteAsync(context, ctoken).FireAndForget();
    }

    private async Task ExecuteAsync(Context context, CancellationToken ctoken)
    {
      // Captured before the await. The success snackbar uses this layout even though the back
      // stack has been popped by then.
      var coordinatorLayout = (context as ICoordinatorBasedActivity)?.GetBaseLayout();
      var voteResult = await _viewModel.VoteAsync(_vettingViewModel, ctoken);

      if (voteResult)
      {
        FragmentController.PopBackStack();
        var response = I18N.String(I18N.VoteDialogSubTitle);
        BaseFragment.BuildSnackbar(coordinatorLayout, response, duration: Snackbar.LengthLong).Show();
      }
      else
      {
        var response = _viewModel.ErrorSummary;
        BaseFragment.BuildSnackbar(coordinatorLayout, response).Show();
      }
    }
  }
}
