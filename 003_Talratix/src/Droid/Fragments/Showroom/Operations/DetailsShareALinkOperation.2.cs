/*
 * Shares the detail view model's ShareUrl as plain text through the system share chooser. It uses
 * the same menu id as CardShareALinkOperation but a different title and icon, and it reports no
 * NumService key.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using System.Threading;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class DetailsShareALinkOperation : BaseOperation
  {
    private readonly ShowroomItemDetailViewModel _viewModel;

    public override int Id => Resource.Id.action_share_link;
    public override int TitleResource => Resource.String.shwShareTooltipText;
    public override int IconResource => Resource.Drawable.ic_action_submit;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    /// <summary>
    /// Unlike the card variant there is no null check here, so this assumes a non-null view model.
    /// </summary>
    public override bool IsEnabled => _viewModel.Initialized;

    public DetailsShareALinkOperation(ShowroomItemDetailViewModel viewModel)
    {
      _viewModel = viewModel;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      var sendIntent = new Intent(Intent.ActionSend);
      sendIntent.SetType("text/plain");
      sendIntent.PutExtra(Intent.ExtraText, _viewModel.ShareUrl);
      context.StartActivity(Intent.CreateChooser(sendIntent, I18N.String(I18N.ShwShareUsing)));
    }
  }
}
