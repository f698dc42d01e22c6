/*
 * A menu action that issues a share from a BaseSharingViewModel. The item's enabled state follows
 * CanShare through a binding. Executing it runs IssueShareAsync behind a fullscreen progress
 * dialog, then reports the outcome in a snackbar. On success it also pops the back stack to leave
 * the screen.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Common.Operations
{
	class AddPermitOperation : BaseOperation, IFragmentControllerOperation
    {
	    private readonly BaseSharingViewModel _viewModel;

	    public override int Id => Resource.Id.shareToCircle;
	    public override int TitleResource => Resource.String.ButtonShareText;
	    public override ShowAsAction ShowAsAction => ShowAsAction.WithText | ShowAsAction.Always;

	    public override bool IsEnabled => _viewModel.CanShare;

	    public IFragmentController FragmentController { get; }

	    public AddPermitOperation(BaseSharingViewModel viewModel, IFragmentController fragmentController)
	    {
	        _viewModel = viewModel;
	        FragmentController = fragmentController;
	    }

	    public override IMenuItem AddToMenu(Context context, IMenu menu)
	    {
	        var menuItem = base.AddToMenu(context, menu);
	        // Keeps the item enabled only while CanShare is true; the binding is kept in Bindings
	        // so the next AddToMenu detaches it.
	        Bindings.Add(this.SetBinding(() => _viewModel.CanShare).WhenSourceChanges(() => menuItem.SetEnabled(IsEnabled)));
	        return menuItem;
        }

	    public override void Execute(Context context, CancellationToken ctoken)
	    {
			ExecuteAsync(context, ctoken).FireAndForget();
		}

		private async Task ExecuteAsync(Context context, CancellationToken ctoken)
		{
			var dialog = new FullscreenProgressDialog<bool>(context, ctoken);
			var success = await dialog.Show(_viewModel.IssueShareAsync(dialog.CancellationToken));
			// Null when the context is not an ICoordinatorBasedActivity, and the snackbar is then
			// built with a null view.
			var view = ((context as ICoordinatorBasedActivity)?.GetBaseLayout());

			if (!success)
			{
				BaseFragment.BuildSnackbar(view, _viewModel.ErrorSummary).Show();
				return;
			}

			BaseFragment.BuildSnackbar(view, I18N.String(I18N.SettingsCircleShareSuccessful), Snackbar.LengthShort).Show();
			// Back navigation happens only after a successful issue; on failure the user stays on
			// the screen.
			FragmentController.PopBackStack();

		}
	}
}
