/*
 * Menu action that lets a logged-in user add an app by name. Execute first checks the login and
 * the view model's API version. It then shows a dialog whose text field is bound to the view
 * model's Name. Confirming runs the view model's create call behind a full-screen progress dialog.
 * On failure it shows the error summary in a snackbar, and on success it opens the DApps tab of a
 * new HomeFragment. The input bindings go into the shared Bindings list and are detached when the
 * dialog is dismissed.
 */
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Java.Lang;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class AddAppOperation : BaseOperation, IFragmentControllerOperation
  {
    private readonly AddAppViewModel _viewModel;
    private readonly bool _isDetailPage;
    private readonly IFragmentController _fragmentController;

    public override int Id => Resource.Id.add_app_button;
    public override int TitleResource => Resource.String.shw_add_app;
    public override int IconResource => Resource.Drawable.ic_action_add;
    public override ShowAsAction ShowAsAction => ShowAsAction.Always;
    public override bool IsEnabled => true;

    public IFragmentController FragmentController => _fragmentController;

    private string ErrorSummary => _viewModel.ErrorSummary;

    public AddAppOperation(string title, int apiVersion, bool isDetailPage, IFragmentController fragmentController)
    {
      // The view model is created once per operation instance, so Name and ErrorSummary carry over
      // between repeated Execute calls on the same instance.
      _viewModel = new AddAppViewModel(title, apiVersion);
      _isDetailPage = isDetailPage;
      _fragmentController = fragmentController;
    }

    public override void Execute(Context context, CancellationToken ctoken)
    {
      if (!AppContext.UserLoggedIn)
      {
        ActionDisabledUntilLoginDialog.Show(context);
        return;
      }

      // An unsupported API version offers an app update instead of the add dialog. The negative
      // button only closes the alert, and nothing else happens.
      if (!_viewModel.IsSupportedApiVersion)
      {
        var builder = new AlertDialog.Builder(context);
        builder.SetTitle(I18N.String(I18N.ShwAddAppApiMismatchTitle))
          .SetMessage(UiUtil.FromHtml(I18N.Format(I18N.ShwAddAppApiMismatchContentMobile, _viewModel.Name.Value)))
          .SetPositiveButton(I18N.String(I18N.ShwAddAppApiMismatchDownloadActionMobile), (obj, e1) =>
          {
            UiUtil.DownloadAppUpdate(context);
          })
          .SetNegativeButton(I18N.String(I18N.ShwAddAppApiMismatchExitActionMobile), (obj, e1) => { })
          .Show();
        return;
      }

      // Reached only by logged-in users with a supported API version, because both earlier
      // branches return first.
      NumService.Handle(NewUserMessage.Key.DApps1);

      var alertBuilder = new AlertDialog.Builder(context);
      alertBuilder.SetTitle(I18N.String(I18N.ShwAddAppTitle));
      var view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.add_custom_app, null);
      // Binding the field to Name registers the bindings in Bindings. OnDismissListener later
      // detaches those same bindings.
      view.FindViewById<ValidatedEditText>(Resource.Id.add_custom_app_input)
        .SetUpBindings(_viewModel.Name, Bindings);
      alertBuilder.SetView(view);
      alertBuilder.SetPositiveButton(Resource.String.shw_add_app_button, async (sender, args) =>
      {
        // Resolves to null when the context is not an ICoordinatorBasedActivity, and that null is
        // passed on to BuildSnackbar as is.
        var coordinatorLayout = (context as ICoordinatorBasedActivity)?.GetBaseLayout();
        // With an invalid or empty name no request is made, and a generic error snackbar is shown
        // instead.
        if (_viewModel.Name.IsValidAndNotEmpty)
        {
          var progressDialog = new FullscreenProgressDialog<string>(context, ctoken);
          // The progress dialog is built with ctoken and hands its own token to CreateAppAsync. A
          // null result counts as failure, and the message then comes from the view model's
          // ErrorSummary.
          var result = await progressDialog.Show(CreateAppAsync(progressDialog.CancellationToken));
          if (result == null)
          {
            BaseFragment.BuildSnackbar(coordinatorLayout, ErrorSummary).Show();
          }
          else
          {
            var fragment = HomeFragment.NewInstance(HomeFragment.HomeTab.DApps);
            _fragmentController.LaunchFragment(fragment, _isDetailPage);
          }
        }
        else
        {
          BaseFragment.BuildSnackbar(
            coordinatorLayout,
            I18N.String(I18N.ShwAddAppButtonError)).Show();
        }
      });
      alertBuilder.SetNegativeButton(Resource.String.shw_add_app_cancel_button, (sender, args) => { });
      alertBuilder.SetOnDismissListener(new OnDismissListener(Bindings));
      alertBuilder.Create().Show();
    }

    private async Task<string> CreateAppAsync(CancellationToken ctoken)
    {
      return await _viewModel.CreateAppAsync(ctoken);
    }

    /// <summary>
    /// Extends Java.Lang.Object so Android can call it as a listener. It holds the same list
    /// instance as Bindings, so clearing it empties the operation's list too.
    /// </summary>
    private class OnDismissListener : Object, IDialogInterfaceOnDismissListener
    {
      private readonly List<Binding> _bindings;

      public OnDismissListener(List<Binding> bindings)
      {
        _bindings = bindings;
      }

      public void OnDismiss(IDialogInterface dialog)
      {
        _bindings.DetatchAndClear();
      }
    }
  }
}
