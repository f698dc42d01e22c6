/*
 * Shares a showroom item's link as plain text through the system share chooser, then reports a
 * NumService key that matches the item type. The action stays disabled until the view model is
 * initialized, and a null view model also disables it.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Model;
using Talratix.ViewModel;
using System.Threading;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class CardShareALinkOperation : BaseOperation
  {
    private readonly ShowroomItemViewModel _viewModel;

    public override int Id => Resource.Id.action_share_link;
    public override int TitleResource => Resource.String.shw_cmenu_share;
    public override int IconResource => Resource.Drawable.ic_action_share;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => _viewModel?.Initialized ?? false;

    public CardShareALinkOperation(ShowroomItemViewModel viewModel)
    {
      _viewModel = viewModel;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      var sendIntent = new Intent(Intent.ActionSend);
      sendIntent.SetType("text/plain");
      sendIntent.PutExtra(Intent.ExtraText, _viewModel.ShareLink);
      context.StartActivity(Intent.CreateChooser(sendIntent, I18N.String(I18N.ShwShareUsing)));
      // Device, App and MakerWanted each report their own key, and any other type reports nothing.
      // The key is sent as soon as the chooser starts, whether or not the user completes a share.
      switch (_viewModel.ItemType)
      {
        case ShowroomItemType.Device:
          NumService.Handle(NewUserMessage.Key.SoftDevices1);
          break;
        case ShowroomItemType.App:
          NumService.Handle(NewUserMessage.Key.DApps1);
          break;
        case ShowroomItemType.MakerWanted:
          NumService.Handle(NewUserMessage.Key.MakerWanted1);
          break;
      }
    }
  }
}
