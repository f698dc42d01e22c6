/*
 * Toggles the user's request status on a maker-wanted item. Execute launches the async work
 * without awaiting it. A logged-out user sees the login dialog instead. Otherwise the MakerWanted1
 * key is reported to NumService, and then the view model toggles the status. No result or error is
 * shown here.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.ViewModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class ToggleRequestOperation : BaseOperation
  {
    private readonly ShowroomMakerWantedViewModel _viewModel;

    public override int Id => Resource.Id.action_toggle_request;
    public override int TitleResource => Resource.String.shw_mw_request;
    public override int IconResource => Resource.Drawable.ic_star;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => _viewModel?.Initialized ?? false;

    public ToggleRequestOperation(ShowroomMakerWantedViewModel viewModel)
    {
      _viewModel = viewModel;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      ExecuteAsync(context, ctoken).FireAndForget();
    }

    /// <summary>
    /// Public, so callers can await the toggle directly instead of going through the
    /// fire-and-forget Execute.
    /// </summary>
    public async Task ExecuteAsync(Context context, CancellationToken ctoken)
    {
      if (!AppContext.UserLoggedIn)
      {
        ActionDisabledUntilLoginDialog.Show(context);
        return;
      }

      NumService.Handle(NewUserMessage.Key.MakerWanted1);

      await _viewModel.ToggleRequestedStatusAsync(ctoken);
    }
  }
}
