/*
 * Opens the bookmarks screen for logged-in users by launching a new BookmarksFragment, tagged with
 * its class name, through the fragment controller. Logged-out users get the login-required dialog
 * instead. There is no IsEnabled override here, so enablement comes from BaseOperation.
 */
using System.Threading;
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class ViewBookmarksOperation : BaseOperation, IFragmentControllerOperation
  {
    public override int Id => Resource.Id.action_bookmarks;
    public override int TitleResource => Resource.String.shw_bookmarked_title;
    public override int IconResource => Resource.Drawable.ic_comm_ber_fav;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;

    public override int Order => 3;

    public IFragmentController FragmentController { get; }

    public ViewBookmarksOperation(IFragmentController fragmentController)
    {
      FragmentController = fragmentController;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      if (!AppContext.UserLoggedIn)
      {
        ActionDisabledUntilLoginDialog.Show(context);
        return;
      }
      // A fresh fragment is created on every tap and is not reused between taps.
      var fragment = new BookmarksFragment();
      FragmentController.LaunchFragment(fragment, nameof(BookmarksFragment));
    }
  }
}
